/*
 * A service that maps a game entity's GUID to a Unity GameObject, using the Try pattern.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IGalaxyEntityFactoryService : IService
{
	bool TryGetValue(GameEntityGUID guid, out UnityEngine.GameObject gameObject);
}
