/*
 * An entity from which a hacking operation can begin. It exposes an Empire and CanHack, which
 * takes a target plus path-check, trace, reroute and failure-list arguments.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;

public interface IHackingOperationStart : IHackingOperationEntity, IGameEntityWithPosition, ILocalizedNameProvider, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity
{
	Empire Empire { get; }

	bool CanHack(IHackingOperationTarget target, bool checkPath, bool isTrace, GameEntityGUID reroutedOperationGUID = default(GameEntityGUID), List<FailureInfo> failureInfos = null);
}
