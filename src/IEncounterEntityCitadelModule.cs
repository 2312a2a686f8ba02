/*
 * Identifies a citadel module within an encounter by its encounter GUID.
 */
using Cyrotor.Unity.Game;

public interface IEncounterEntityCitadelModule
{
	GameEntityGUID CitadelModuleEncounterGUID { get; }
}
