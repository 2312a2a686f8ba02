// Stand-in for the AI module's record of one honor action and its costs.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct HonorActionSnapshot
	{
		public string ActionName { get; set; }

		public CostsSnapshot CostsSnapshot { get; set; }
	}
}
