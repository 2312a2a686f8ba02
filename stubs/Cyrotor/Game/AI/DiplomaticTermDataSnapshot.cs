// Stand-in for the AI module's record of one diplomatic term between two empires: its costs each way and failed prerequisites.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct DiplomaticTermDataSnapshot
	{
		public string DiplomaticTermName { get; set; }

		public PrerequisitesSnapshot GlobalPrerequisites { get; set; }

		public int OtherEmpireIndex { get; set; }

		public int ReferenceEmpireIndex { get; set; }

		public CostsSnapshot ReferenceProposesAndProvides { get; set; }

		public CostsSnapshot ReferenceProposesAndReceives { get; set; }
	}
}
