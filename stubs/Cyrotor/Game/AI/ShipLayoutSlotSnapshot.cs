// Stand-in for the AI module's record of one ship layout slot: its name, costs, linked slots and allowed module categories.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct ShipLayoutSlotSnapshot
	{
		public enum ModuleCategory
		{
			None,
			Weapon,
			Defense,
			Support,
			Destruction,
			Squadron
		}

		public bool ArePrerequisitesValid { get; set; }

		public ShipLayoutSlotSnapshot.ModuleCategory[] Categories { get; set; }

		public CostsSnapshot Costs { get; set; }

		public bool IsHidden { get; set; }

		public int[] LinkedSlots { get; set; }

		public float ModuleCostMultiplier { get; set; }

		public string SlotName { get; set; }
	}
}
