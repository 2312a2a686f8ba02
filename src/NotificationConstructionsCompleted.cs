/*
 * IsRelated accepts every event, so one notification can gather many construction events. Each
 * Bind appends one record holding the context GUID and the constructible name, then marks the
 * window dirty. Clear empties the gathered list. The list is saved as elements named
 * ConstructionCompleted, and each record writes its own two fields.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

/// <summary>
/// Stackable notification listing completed constructions: each related event adds the context
/// (system or fleet) and the name of the constructible.
/// </summary>
public class NotificationConstructionsCompleted : GuiNotification, IStackableNotification
{
	private List<ConstructionCompleted> constructionsCompleted = new List<ConstructionCompleted>();

	public NotificationConstructionsCompleted()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<Prophet.ConstructionCompletedNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public List<ConstructionCompleted> ConstructionsCompleted
	{
		get
		{
			return this.constructionsCompleted;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			// A failed base binding stops here, before any record is added.
			return false;
		}
		EventConstructionCompleted eventConstructionCompleted = gameEvent as EventConstructionCompleted;
		if (eventConstructionCompleted == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		// An event without a context is recorded with the Zero GUID.
		GameEntityGUID contextGuid = (eventConstructionCompleted.Context != null) ? eventConstructionCompleted.Context.GUID : GameEntityGUID.Zero;
		this.constructionsCompleted.Add(new ConstructionCompleted(contextGuid, eventConstructionCompleted.ConstructibleName));
		// Set on every added record, so the window's dirty flag covers stacked events as well as
		// the first one.
		this.NotificationWindow.Dirty = true;
		return true;
	}

	public bool IsRelated(GameEvent gameEvent)
	{
		// No filtering is done here; the event type is checked only in Bind.
		return true;
	}

	public void Clear()
	{
		this.constructionsCompleted.Clear();
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.constructionsCompleted = serializer.SerializeElement<ConstructionCompleted>("ConstructionsCompleted", this.constructionsCompleted, "ConstructionCompleted");
	}

	public class ConstructionCompleted : ISerializable
	{
		/// <summary>
		/// An empty record holds the Zero context and an empty name.
		/// </summary>
		public ConstructionCompleted()
		{
			this.ContextGUID = GameEntityGUID.Zero;
			this.ConstructibleName = StaticString.Empty;
		}

		public ConstructionCompleted(GameEntityGUID contextGuid, StaticString constructibleName)
		{
			this.ContextGUID = contextGuid;
			this.ConstructibleName = constructibleName;
		}

		public GameEntityGUID ContextGUID { get; private set; }

		public StaticString ConstructibleName { get; private set; }

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
			this.ContextGUID = serializer.SerializeElement<GameEntityGUID>("ContextGUID", this.ContextGUID);
			this.ConstructibleName = serializer.SerializeElement<StaticString>("ConstructibleName", this.ConstructibleName);
		}
	}
}
