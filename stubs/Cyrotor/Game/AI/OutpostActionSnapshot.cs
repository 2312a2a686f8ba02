// Stand-in for the AI module's record of one outpost action, its kind and its costs.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct OutpostActionSnapshot
	{
		public string ActionName { get; set; }

		public string ActionType { get; set; }

		public CostsSnapshot CostsSnapshot { get; set; }
	}
}
