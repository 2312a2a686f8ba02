// Stand-in for the AI module's record of one constructible: its name, whether it can be built and its costs.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct ConstructibleDataSnapshot
	{
		public CostsSnapshot CostsSnapshot { get; set; }

		public bool IsBuildable { get; set; }

		public string Name { get; set; }
	}
}
