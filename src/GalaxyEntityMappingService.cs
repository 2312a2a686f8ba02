// Stand-in for the mapping of the game's entities to their art: no art is here, so an entity has no prefab but a fleet's body (a blank placeholder holding its mesh), and an object asked for by class is a blank placeholder holding the game's components its callers use.
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GalaxyEntityMappingService : IGalaxyEntityMappingService
{
	private static readonly Dictionary<string, Type> ComponentTypes = new Dictionary<string, Type>
	{
		{ "ClassWreckedMothership", typeof(WreckedMothershipCursorTarget) },
		{ "VictoryWonderFeedback", typeof(GalaxyWonderVictoryFeedback) }
	};

	private GameObject fleetBodyPrefab;

	public string LastInstanciedObjectAssetName { get; private set; }

	public GameObject Instantiate(string className, SimulationObject simulationObject, InterpreterContext context)
	{
		this.LastInstanciedObjectAssetName = className;
		GameObject gameObject = new GameObject(className);
		Type componentType;
		if (className != null && (GalaxyEntityMappingService.ComponentTypes.TryGetValue(className, out componentType) || className.EndsWith("Module", StringComparison.Ordinal) || className.EndsWith("Probe", StringComparison.Ordinal)))
		{
			// A fleet's module (colonization, probes) flies to its target with its mesh and feedback.
			componentType = componentType ?? typeof(GalaxyFleetActionModule);
			GalaxyEntityFactory.FillPlaceholders(gameObject.AddComponent(componentType));
		}

		return gameObject;
	}

	public GameObject GetPrefab(IGameEntity gameEntity, string className, InterpreterContext context = null)
	{
		// A fleet's body is a blank placeholder holding the mesh that the fleet docks by.
		if (className == "ClassGarrisonFleet.Body")
		{
			if (this.fleetBodyPrefab == null)
			{
				this.fleetBodyPrefab = new GameObject(className);
				GameObject mesh = new GameObject("Mesh");
				mesh.transform.parent = this.fleetBodyPrefab.transform;
				mesh.AddComponent<DashedMeshRenderer>();
			}

			this.LastInstanciedObjectAssetName = className;
			return this.fleetBodyPrefab;
		}

		return null;
	}

	public void FillAssetPath(IGameEntity gameEntity, string className, InterpreterContext context, List<string> assetPaths)
	{
	}
}
