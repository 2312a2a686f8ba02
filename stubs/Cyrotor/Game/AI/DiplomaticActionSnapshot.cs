// Stand-in for the AI module's record of one diplomatic action an empire can take toward another, with its costs.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct DiplomaticActionSnapshot
	{
		public string ActionName { get; set; }

		public string ActionType { get; set; }

		public CostsSnapshot CostsSnapshot { get; set; }

		public int EmpireIndex { get; set; }
	}
}
