/// <summary>
/// Exposes a ship's current and maximum lifeforce transfer per turn.
/// </summary>
public interface IShipResourceTransferInfoProvider
{
	float MaximumLifeforceTransferPerTurn { get; }

	float LifeforceTransferPerTurn { get; }
}
