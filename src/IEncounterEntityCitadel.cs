/*
 * Identifies a citadel within an encounter by its encounter GUID.
 */
using Cyrotor.Unity.Game;

public interface IEncounterEntityCitadel
{
	GameEntityGUID CitadelEncounterGUID { get; }
}
