/*
 * A positioned, empire-owned entity that feeds fog of war and vision: range, strength, active and
 * dirty flags, and whether it shares vision.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IGameEntityWithVision : IGameEntityWithGalaxyPosition, IEmpireProvider, IFogOfWarProviderEntity
{
	bool CanShareVision { get; }

	bool FogOfWarActive { get; }

	/// <summary>
	/// The new modifier hides any FogOfWarDirty of the same name from a base interface; this one is
	/// read-write.
	/// </summary>
	new bool FogOfWarDirty { get; set; }

	void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders);

	bool VisionActive { get; }

	bool VisionDirty { get; set; }

	float VisionRange { get; }

	float VisionStrength { get; }
}
