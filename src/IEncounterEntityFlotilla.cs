/*
 * Identifies a flotilla within an encounter by its encounter GUID.
 */
using Cyrotor.Unity.Game;

public interface IEncounterEntityFlotilla
{
	GameEntityGUID FlotillaEncounterGUID { get; }
}
