/*
 * Identifies a module within an encounter by its encounter GUID.
 */
using Cyrotor.Unity.Game;

public interface IEncounterEntityModule
{
	GameEntityGUID ModuleEncounterGUID { get; }
}
