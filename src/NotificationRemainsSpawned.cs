/*
 * Notification on a game node announcing that remains have appeared, kept only while those remains
 * exist. Bind takes the Remains from an EventRemainsSpawned and stores its GUID, and that GUID is
 * the only field serialized here. Load looks the remains up again through the entity repository
 * and subscribes to repository changes, so removing that entity dismisses the notification. Unload
 * unsubscribes and drops the reference. The title and description come from the remains'
 * definition name and its own description.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;

public class NotificationRemainsSpawned : NotificationOnGameNode
{
	/// <summary>
	/// Persisted key that Load uses to resolve Remains again after deserialization.
	/// </summary>
	private GameEntityGUID remainsGUID;

	/// <summary>
	/// Held between Load and Unload so that the change handler can be detached.
	/// </summary>
	private IGameEntityRepositoryService entityRepository;

	public Remains Remains { get; private set; }

	public NotificationRemainsSpawned()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventRemainsSpawned eventRemainsSpawned = gameEvent as EventRemainsSpawned;
		if (eventRemainsSpawned == null)
		{
			global::Game.LogError("The event must be an EventRemainsSpawned.");
			return false;
		}
		Remains = eventRemainsSpawned.Remains;
		remainsGUID = eventRemainsSpawned.Remains.GUID;
		return true;
	}

	public override bool Load()  
	{
		if (!base.Load())
		{
			return false;
		}
		entityRepository = Services.GetService<IGameEntityRepositoryService>();
		Gui.AssertNotNull(entityRepository);
		// The subscription comes before the lookup, so a Load that fails still leaves the handler
		// attached until Unload.
		entityRepository.GameEntityRepositoryChange += EntityRepository_GameEntityRepositoryChange;
		if (!entityRepository.TryGetValue<Remains>(remainsGUID, out Remains remains))
		{
			global::Gui.LogError("Could not retrieve entity#{0}", remainsGUID);
			return false;
		}
		Remains = remains;
		return true;
	}

	public override void Unload()
	{
		base.Unload();
		if (entityRepository != null)
		{
			entityRepository.GameEntityRepositoryChange -= EntityRepository_GameEntityRepositoryChange;
			entityRepository = null;
		}
		// GetTitle and GetDescription assert that Remains is not null, so they need a later Load
		// or Bind.
		Remains = null;
	}

	public override string GetTitle()
	{
		Gui.AssertNotNull(Remains);
		string text = global::Gui.GetLocalizedTitle(Remains.Definition.Name, false);
		StaticString raw = GetRawTitle();
		return global::Gui.Localize(raw, text);
	}

	public override string GetDescription()
	{
		Gui.AssertNotNull(Remains);
		string text = Remains.GetDescription();
		StaticString raw = GetRawDescription();
		return global::Gui.Localize(raw, text);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		remainsGUID = serializer.SerializeAttribute<GameEntityGUID>("RemainsGUID", remainsGUID);
	}

	private void EntityRepository_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		// Only removal of this notification's own remains triggers dismissal; additions and other
		// entities are ignored.
		if (e.Action == GameEntityRepositoryChangeAction.Remove && remainsGUID == (GameEntityGUID)e.GameEntityGuid)
		{
			global::Gui.GuiNotificationService.DismissGuiNotification(this, false);
		}
	}
}
