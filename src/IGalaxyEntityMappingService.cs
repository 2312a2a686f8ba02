/*
 * A service that maps a game entity and class name to Unity content. Instantiate builds a
 * GameObject for a simulation object. GetPrefab returns the prefab, and its context may be left
 * null. FillAssetPath writes asset paths into a list the caller supplies.
 * LastInstanciedObjectAssetName exposes an asset name.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IGalaxyEntityMappingService : IService
{
	string LastInstanciedObjectAssetName { get; }

	UnityEngine.GameObject Instantiate(string className, SimulationObject simulationObject, InterpreterContext context);

	UnityEngine.GameObject GetPrefab(IGameEntity gameEntity, string className, InterpreterContext context = null);

	void FillAssetPath(IGameEntity gameEntity, string className, InterpreterContext context, List<string> assetPaths);
}
