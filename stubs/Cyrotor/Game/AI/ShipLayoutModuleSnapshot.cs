// Stand-in for the AI module's record of one module and the layout slots it fits.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct ShipLayoutModuleSnapshot
	{
		public string ModuleName { get; set; }

		public int[] SlotIndexes { get; set; }
	}
}
