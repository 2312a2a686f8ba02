using Cyrotor;

/// <summary>
/// What the battle screens read about one ship, whether from a group's setup or from the battle.
/// </summary>
public interface IEncounterShipRequestedData
{
	bool ActiveInEncounter { get; }

	GameEntityGUID CamouflagedShipDesignGUID { get; }

	Empire Empire { get; }

	bool IsCamouflaged { get; }

	StaticString LevelName { get; }

	Ship Ship { get; }

	ShipDesign ShipDesign { get; }

	GameEntityGUID ShipGUID { get; }

	EncounterEntityStatus Status { get; }

	float GetPropertyValue(StaticString propertyName);
}
