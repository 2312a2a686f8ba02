/*
 * Service handling fog of war and exploration per empire. It reveals areas around a point or
 * between two, combines fog from one empire into another, and tracks entities with vision. It
 * exposes a distance field per empire, a revision number and refresh events, and the server's
 * update orders can be flushed or held.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IVisibilityService : IService, IDumpable
{
	event VisibilityRefreshedEventHandler VisibilityRefreshed;

	event Action ServerVisibilityUpdated;

	Rect GalaxyBounds { get; }

	int VisibilityRevision { get; }

	void NotifyVisibilityHasChanged(Empire empire);

	byte[] GetFogOfWarDistanceField(Empire empire);

	bool IsExplored(Empire empire, GalaxyPosition position);

	bool IsExplored(Empire empire, GalaxyPosition position, float signedDistanceFromFogOfWar);

	void RevealBetween(Vector2 center0, Vector2 center1, float radius, Empire empire);

	void RevealAround(Vector2 center, float radius, Cyrotor.Unity.Game.Empire empire);

	void RevealAround(Vector2 center, float radius, int empireIndex);

	void CombineFogOfWar(int providerEmpireIndex, int receiverEmpireIndex);

	void AddGameEntityWithVision(IGameEntityWithVision entity);

	void RemoveGameEntityWithVision(IGameEntityWithVision entity);

	/// <summary>
	/// additionalRefreshBits is a long bit set defaulting to 0, so a plain call adds no extra bits.
	/// </summary>
	void ForceRefresh(long additionalRefreshBits = 0L, bool forceOrder = false);

	void ForceRefreshFogOfWar(IFogOfWarProviderEntity fogOfWarProviderEntity);

	void ServerFlushUpdateOrder();

	void AllowSendOrders(bool allow);
}
