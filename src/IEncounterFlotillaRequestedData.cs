using System.Collections.Generic;

/// <summary>
/// What the battle screens read about one flotilla, whether from a group's setup or from the battle.
/// </summary>
public interface IEncounterFlotillaRequestedData
{
	EncounterFlotillaDefinition FlotillaDefinition { get; }

	bool IsFlotillaValid { get; }

	IEnumerable<IEncounterShipRequestedData> ShipsData { get; }
}
