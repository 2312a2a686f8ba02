// Stand-in for the AI module's record of one cost: the resource, the amount and when it is paid.
namespace Cyrotor.AI.Common.DataStructure
{
	public struct CostSnapshot
	{
		public CostSnapshot(string resourceName, float amount, bool instant, bool instantOnCompletion)
		{
			this.ResourceName = resourceName;
			this.Amount = amount;
			this.Instant = instant;
			this.InstantOnCompletion = instantOnCompletion;
		}

		public float Amount { get; set; }

		public bool Instant { get; set; }

		public bool InstantOnCompletion { get; set; }

		public string ResourceName { get; set; }
	}
}
