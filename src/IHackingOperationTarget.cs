/*
 * The counterpart of IHackingOperationStart, with the same base interfaces. CanBeHacked takes the
 * start, and unlike CanHack it has no path flag and its reroutedOperationGUID has no default.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;

public interface IHackingOperationTarget : IHackingOperationEntity, IGameEntityWithPosition, ILocalizedNameProvider, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity
{
	bool CanBeHacked(IHackingOperationStart start, bool isTrace, GameEntityGUID reroutedOperationGUID, List<FailureInfo> failureInfos = null);
}
