using System;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Makes the galaxy object of each game entity the galaxy view shows (a planet, a node with its
/// docking controller, a hangar, a fleet, a probe, an obliterator's projectile), ignites it, and follows the entity repository: an entity added
/// gets its object, an entity removed loses it. The objects draw nothing (the renderers are
/// stand-ins); their controllers, docking slots and cursor targets run. It is also the culling
/// service: the camera draws nothing and sees the whole galaxy, so every active object is in view.
/// </summary>
public class GalaxyEntityFactory : IGalaxyEntityFactoryService, IGalaxyEntityCullingService, IGalaxyPositioningService
{
	private readonly Dictionary<GameEntityGUID, GameObject> gameObjects = new Dictionary<GameEntityGUID, GameObject>();

	private Transform parent;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	public bool TryGetValue(GameEntityGUID guid, out GameObject gameObject)
	{
		return this.gameObjects.TryGetValue(guid, out gameObject);
	}

	public bool TryGetVisibleEntities<T>(out List<IGalaxyEntityWithCulling> visibleEntities) where T : IGalaxyEntityWithCulling
	{
		visibleEntities = new List<IGalaxyEntityWithCulling>();
		foreach (GameObject gameObject in this.gameObjects.Values)
		{
			T galaxyEntity = gameObject.GetComponent<T>();
			if (galaxyEntity != null)
			{
				galaxyEntity.Visible = gameObject.activeInHierarchy;
				if (galaxyEntity.Visible)
				{
					visibleEntities.Add(galaxyEntity);
				}
			}
		}

		return visibleEntities.Count > 0;
	}

	// The galaxy object of the node at a position (the scan view's node labels find their cursor target there).
	public T GetGalaxyEntity<T>(NodePosition nodePosition) where T : GalaxyEntity
	{
		GameNode gameNode = Services.GetService<IPositioningService>().GetGameNode(nodePosition);
		GameObject gameObject;
		return (gameNode != null && this.gameObjects.TryGetValue(gameNode.GUID, out gameObject)) ? gameObject.GetComponent<T>() : null;
	}

	/// <summary>
	/// The planets first (their star systems find them), the nodes (the fleets and hangars find
	/// their node's object), then the hangars (the docking slots find theirs), then the fleets.
	/// </summary>
	public void Load(Transform parent)
	{
		this.parent = parent;
		// The docking slots' prefabs, art that is not here: blank placeholders holding the slot's cursor target.
		foreach (string path in new string[] { "Prefabs/Game/Dock/DockingSlotWithHangar", "Prefabs/Game/Dock/DockingSlot" })
		{
			if (Resources.Load(path) == null)
			{
				GameObject prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
				GalaxyEntityFactory.FillPlaceholders(prefab.AddComponent<DockingSlotCursorTarget>());
				Resources.Add(path, prefab);
			}
		}

		this.gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		List<IGameEntity> gameEntities = new List<IGameEntity>(this.gameEntityRepositoryService.GameEntities);
		foreach (IGameEntity gameEntity in gameEntities.FindAll(entity => entity is Planet))
		{
			this.Create(gameEntity);
		}

		foreach (IGameEntity gameEntity in gameEntities.FindAll(entity => entity is GameNode))
		{
			this.Create(gameEntity);
		}

		foreach (IGameEntity gameEntity in gameEntities.FindAll(entity => entity is Hangar))
		{
			this.Create(gameEntity);
		}

		foreach (IGameEntity gameEntity in gameEntities.FindAll(entity => entity is Fleet || entity is Probe || entity is ObliteratorProjectile))
		{
			this.Create(gameEntity);
		}

		this.gameEntityRepositoryService.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;
	}

	public void Unload()
	{
		if (this.gameEntityRepositoryService != null)
		{
			this.gameEntityRepositoryService.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
			this.gameEntityRepositoryService = null;
		}

		foreach (GameEntityGUID guid in new List<GameEntityGUID>(this.gameObjects.Keys))
		{
			this.Destroy(guid);
		}
	}

	private void Create(IGameEntity gameEntity)
	{
		Type galaxyEntityType = null;
		Type cursorTargetType = null;
		if (gameEntity is SpecialNode)
		{
			galaxyEntityType = typeof(GalaxySpecialNode);
			cursorTargetType = typeof(GalaxySpecialNodeCursorTarget);
		}
		else if (gameEntity is StarSystemNode)
		{
			galaxyEntityType = typeof(GalaxyStarSystem);
			cursorTargetType = typeof(GalaxyStarSystemCursorTarget);
		}
		else if (gameEntity is GameNode)
		{
			galaxyEntityType = typeof(GalaxyNode);
		}
		else if (gameEntity is Planet)
		{
			galaxyEntityType = typeof(GalaxyPlanet);
			cursorTargetType = typeof(GalaxyPlanetCursorTarget);
		}
		else if (gameEntity is Fleet)
		{
			galaxyEntityType = typeof(GalaxyFleet);
			cursorTargetType = typeof(GalaxyFleetCursorTarget);
		}
		else if (gameEntity is Hangar)
		{
			galaxyEntityType = typeof(GalaxyHangar);
			cursorTargetType = typeof(GalaxyHangarCursorTarget);
		}
		else if (gameEntity is Probe)
		{
			galaxyEntityType = typeof(GalaxyProbe);
		}
		else if (gameEntity is ObliteratorProjectile)
		{
			galaxyEntityType = typeof(GalaxyObliteratorProjectile);
		}

		if (galaxyEntityType == null || this.gameObjects.ContainsKey(gameEntity.GUID))
		{
			return;
		}

		GameObject gameObject = new GameObject(galaxyEntityType.Name + "_" + gameEntity.GUID);
		gameObject.transform.parent = this.parent;
		// A hangar stays hidden until it shows itself, holding ships, and registers as visible.
		gameObject.SetActive(!(gameEntity is Hangar));
		GalaxyEntity galaxyEntity = (GalaxyEntity)gameObject.AddComponent(galaxyEntityType);
		GalaxyEntityFactory.FillPlaceholders(galaxyEntity);
		GalaxyStarSystem galaxyStarSystem = galaxyEntity as GalaxyStarSystem;
		if (galaxyStarSystem != null)
		{
			// A star system's prefab holds its vision (0), influence (1) and metaplot influence (3) disks, and its guard circle the citadel's.
			foreach (int managerIndex in new int[] { 0, 1, 3 })
			{
				GameObject disk = new GameObject("Disk" + managerIndex);
				disk.transform.parent = gameObject.transform;
				disk.AddComponent<DiskRenderer>().ManagerIndex = managerIndex;
			}

			GameObject citadelGuard = new GameObject("CitadelGuard");
			citadelGuard.transform.parent = galaxyStarSystem.GuardFeedbackPrefab.transform;
			citadelGuard.AddComponent<CircleRenderer>();
		}

		if (cursorTargetType != null)
		{
			Component cursorTarget = gameObject.AddComponent(cursorTargetType);
			GalaxyEntityFactory.FillPlaceholders(cursorTarget);
			GuiPrefab.Awake(cursorTarget);
		}

		GuiPrefab.Awake(galaxyEntity);

		this.gameObjects.Add(gameEntity.GUID, gameObject);
		Cyrotor.Coroutine.StartCoroutine(galaxyEntity.Ignite(gameEntity)).RunUntilIsFinished();
	}

	// The fields a prefab fills: an object or a component gets a blank child holding it, a prefab (art
	// that is not here) a blank object out of the scene with its circle and its mesh.
	public static void FillPlaceholders(Component component)
	{
		for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Type fieldType = field.FieldType;
				bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeFieldAttribute), true);
				if (!serialized || field.GetValue(component) != null || (!fieldType.IsAssignableFrom(typeof(GameObject)) && (!typeof(Component).IsAssignableFrom(fieldType) || fieldType.IsAbstract)))
				{
					continue;
				}

				GameObject gameObject = new GameObject(field.Name);
				if (!field.Name.EndsWith("Prefab", StringComparison.Ordinal))
				{
					gameObject.transform.parent = component.transform;
				}
				else
				{
					// The galaxy's feedback prefabs (orbits, docking and guard circles) draw a circle, the others (a path's portal) a mesh.
					gameObject.AddComponent<CircleRenderer>();
					gameObject.AddComponent<MeshRenderer>().material = new Material();
				}

				field.SetValue(component, fieldType.IsAssignableFrom(typeof(GameObject)) ? (object)gameObject : ((fieldType == typeof(Transform)) ? gameObject.transform : gameObject.AddComponent(fieldType)));
			}
		}
	}

	private void Destroy(GameEntityGUID guid)
	{
		GameObject gameObject;
		if (this.gameObjects.TryGetValue(guid, out gameObject))
		{
			this.gameObjects.Remove(guid);
			// The entities shown under it (a node's hangars and docked fleets) are destroyed with it.
			foreach (GalaxyEntity galaxyEntity in gameObject.GetComponentsInChildren<GalaxyEntity>(true))
			{
				if (galaxyEntity.GameEntity != null)
				{
					galaxyEntity.Release(GalaxyEntity.UnbindType.Destroy);
				}
			}

			UnityEngine.Object.Destroy(gameObject);
		}
	}

	private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		IGameEntity gameEntity;
		if (e.Action == GameEntityRepositoryChangeAction.Add && this.gameEntityRepositoryService.TryGetValue(e.GUID, out gameEntity))
		{
			this.Create(gameEntity);
		}
		else if (e.Action == GameEntityRepositoryChangeAction.Remove)
		{
			this.Destroy(e.GUID);
		}
	}
}
