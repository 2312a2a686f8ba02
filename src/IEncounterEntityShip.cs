/*
 * Identifies a ship within an encounter by its encounter GUID.
 */
using Cyrotor.Unity.Game;

public interface IEncounterEntityShip
{
	GameEntityGUID ShipEncounterGUID { get; }
}
