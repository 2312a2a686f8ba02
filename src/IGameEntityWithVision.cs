using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IGameEntityWithVision : IGameEntity
{
	bool CanShareVision { get; }

	Empire Empire { get; }

	bool FogOfWarActive { get; }

	bool FogOfWarDirty { get; }

	Cyrotor.Unity.Framework.GalaxyPosition GalaxyPosition { get; }

	void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders);

	bool VisionActive { get; }

	bool VisionDirty { get; }

	float VisionRange { get; }

	float VisionStrength { get; }
}
