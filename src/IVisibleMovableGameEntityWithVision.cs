/*
 * Combines a movable vision entity with visibility and fog of war roles and raises an event when
 * its position changes.
 */
using System;

public interface IVisibleMovableGameEntityWithVision : IMovableGameEntityWithVision, IVisibleEntity, IGameEntityWithVision, IGameEntityWithGalaxyPosition, IVisionEntity, IFogOfWarProviderEntity, IGameEntity, IEmpireProvider
{
	event EventHandler PositionChanged;
}
