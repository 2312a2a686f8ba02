using System.Collections.Generic;

/// <summary>
/// What the battle screens read about one fleet or garrison, whether from a setup or from the battle.
/// </summary>
public interface IEncounterGarrisonRequestedData
{
	GameNode EstimatedEscapeNode { get; }

	string GarrisonLocalizedName { get; }

	IEnumerable<IEncounterShipRequestedData> ShipsData { get; }
}
