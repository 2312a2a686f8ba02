// Stand-in for the AI module's record of one election action and its costs.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct ElectionActionDataSnapshot
	{
		public CostsSnapshot CostsSnapshot { get; set; }

		public string ElectionActionName { get; set; }
	}
}
