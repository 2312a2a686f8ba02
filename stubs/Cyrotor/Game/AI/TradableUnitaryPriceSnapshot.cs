// Stand-in for the AI module's record of a tradable's unit price, one per resource it can be paid with.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct TradableUnitaryPriceSnapshot
	{
		public TradableUnitaryPriceSnapshot.UnitaryPrice[] PricePerResource { get; set; }

		public struct UnitaryPrice
		{
			public float Amount { get; set; }

			public string ResourceName { get; set; }
		}
	}
}
