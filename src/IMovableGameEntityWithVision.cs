/*
 * A vision entity that moves, so it also holds a settable previous galaxy position.
 */
using Cyrotor.Unity.Framework;

public interface IMovableGameEntityWithVision : IGameEntityWithVision
{
	GalaxyPosition PreviousGalaxyPosition { get; set; }
}
