/*
 * Shows a planet being destroyed by a fleet and lets the window reach both entities. Bind keeps
 * direct references plus their GUIDs, and only the GUIDs are saved. After loading, the references
 * are null, so the DestroyedPlanet and DestroyerFleet getters rebuild them through FindEntity from
 * the entity repository. The Fleet property is the destroyer.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// Warns that a planet is being destroyed by a fleet. The planet and the fleet are saved by GUID
/// and found again in the entity repository.
/// </summary>
public class NotificationPlanetDestroyed : NotificationOnGameNode, INotificationOnFleet
{
	/// <summary>
	/// Cached reference; null after loading until the getter resolves it.
	/// </summary>
	private Planet destroyedPlanet;

	/// <summary>
	/// Zero marks that no planet was known; FindEntity returns null for it.
	/// </summary>
	private GameEntityGUID destroyedPlanetGuid = GameEntityGUID.Zero;

	private Fleet destroyerFleet;

	private GameEntityGUID destroyerFleetGuid = GameEntityGUID.Zero;

	public NotificationPlanetDestroyed()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<PlanetDestroyedNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	/// <summary>
	/// A failed lookup leaves the cache null, so each later access tries again.
	/// </summary>
	public Planet DestroyedPlanet
	{
		get
		{
			if (this.destroyedPlanet == null)
			{
				this.destroyedPlanet = NotificationPlanetDestroyed.FindEntity(this.destroyedPlanetGuid) as Planet;
			}
			return this.destroyedPlanet;
		}
	}

	public Fleet DestroyerFleet
	{
		get
		{
			if (this.destroyerFleet == null)
			{
				this.destroyerFleet = NotificationPlanetDestroyed.FindEntity(this.destroyerFleetGuid) as Fleet;
			}
			return this.destroyerFleet;
		}
	}

	/// <summary>
	/// Meets INotificationOnFleet by exposing the destroying fleet.
	/// </summary>
	public Fleet Fleet
	{
		get
		{
			return this.DestroyerFleet;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnPlanetDestruction eventOnPlanetDestruction = gameEvent as EventOnPlanetDestruction;
		if (eventOnPlanetDestruction == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		// A null planet or fleet in the event is stored as a Zero GUID.
		this.destroyedPlanet = eventOnPlanetDestruction.Planet;
		this.destroyedPlanetGuid = (this.destroyedPlanet != null) ? this.destroyedPlanet.GUID : GameEntityGUID.Zero;
		this.destroyerFleet = eventOnPlanetDestruction.Destroyer;
		this.destroyerFleetGuid = (this.destroyerFleet != null) ? this.destroyerFleet.GUID : GameEntityGUID.Zero;
		return true;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Only GUIDs are written; the entities come back lazily through the getters.
		this.destroyedPlanetGuid = serializer.SerializeElement<GameEntityGUID>("DestroyedPlanetGUID", this.destroyedPlanetGuid);
		this.destroyerFleetGuid = serializer.SerializeElement<GameEntityGUID>("DestroyerFleetGUID", this.destroyerFleetGuid);
	}

	/// <summary>
	/// Returns null for a Zero GUID without asking for the service, and also when the repository
	/// service is missing or has no entity with that GUID.
	/// </summary>
	private static IGameEntity FindEntity(GameEntityGUID guid)
	{
		if (guid == GameEntityGUID.Zero)
		{
			return null;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (service != null && service.TryGetValue(guid, out gameEntity))
		{
			return gameEntity;
		}
		return null;
	}
}
