// Stand-in for the AI module's record of what something costs: its costs and its buyout prices in money and empire points.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct CostsSnapshot
	{
		public float BuyoutByEmpirePointCost { get; set; }

		public float BuyoutCost { get; set; }

		public CostSnapshot[] Costs { get; set; }
	}
}
