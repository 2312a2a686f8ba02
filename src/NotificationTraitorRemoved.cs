/*
 * Shows, through the information notification window, how many traitor populations were removed
 * and where, and can take the player to that node in the scan view. Bind copies the node and count
 * from an EventTraitorRemoved. The node is held both as a reference and as its GUID, but only the
 * GUID and count are serialized, so after loading the GameNode getter finds the node again in the
 * entity repository. HasLocation, ShowLocation and OnActivate all read the node through that
 * getter.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// Scan-view notification: traitor populations of the empire were removed from a node of another
/// empire.
/// </summary>
public class NotificationTraitorRemoved : GuiNotification, IScanNotification
{
	/// <summary>
	/// Cached reference; it is null after loading until the getter resolves gameNodeGuid.
	/// </summary>
	private GameNode gameNode;

	private GameEntityGUID gameNodeGuid = GameEntityGUID.Zero;

	public NotificationTraitorRemoved()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public int Count { get; private set; }

	public GameNode GameNode
	{
		get
		{
			// Looks up only when nothing is cached and a GUID is set. A missing service, an
			// unknown GUID or an entity that is not a GameNode leaves the cache null, so the
			// lookup runs again on the next read.
			if (this.gameNode == null && this.gameNodeGuid != GameEntityGUID.Zero)
			{
				IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if (service != null && service.TryGetValue(this.gameNodeGuid, out gameEntity))
				{
					this.gameNode = gameEntity as GameNode;
				}
			}
			return this.gameNode;
		}
		private set
		{
			this.gameNode = value;
			// Keeps the GUID in step with the reference (Zero for null), so serialization stores
			// the same node.
			this.gameNodeGuid = (value != null) ? value.GUID : GameEntityGUID.Zero;
		}
	}

	public override bool HasLocation
	{
		get
		{
			return this.GameNode != null;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventTraitorRemoved eventTraitorRemoved = gameEvent as EventTraitorRemoved;
		if (eventTraitorRemoved == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		this.GameNode = eventTraitorRemoved.GameNode;
		this.Count = eventTraitorRemoved.Count;
		return true;
	}

	public override string GetDescription()
	{
		return Gui.Localize(base.GetDescription(), this.Count);
	}

	public override void ShowLocation()
	{
		GameNode node = this.GameNode;
		if (node != null)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(node.GalaxyPosition);
		}
	}

	public void OnActivate()
	{
		// Enters the scan view first, and leaves an already active scan view as it is, so the
		// location is shown there.
		if (!Gui.GuiGameWindowService.IsInScanView)
		{
			Gui.GuiGameWindowService.ToggleScanView();
		}
		if (this.HasLocation)
		{
			this.ShowLocation();
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.gameNodeGuid = serializer.SerializeElement<GameEntityGUID>("GameNodeGUID", this.gameNodeGuid);
		this.Count = serializer.SerializeElement<int>("Count", this.Count);
	}
}
