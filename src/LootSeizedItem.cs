using Cyrotor;

/// <summary>
/// A line showing an amount of a resource the winner of a ground battle seized.
/// </summary>
public class LootSeizedItem : GuiBehaviour
{
	public float Amount { get; private set; }

	public Empire Empire { get; private set; }

	public StaticString ResourceName { get; private set; }

	public void RefreshLoot(Empire empire, StaticString resourceName, float amount)
	{
		this.Empire = empire;
		this.ResourceName = resourceName;
		this.Amount = amount;
	}
}
