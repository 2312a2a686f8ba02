/*
 * Builds an information notification for a marketplace event that has started. Bind snapshots the
 * event's name, target and remaining turns, and the same three values are serialized as
 * attributes. Title and description are resolved from the event's own GUI entries, with the target
 * and duration filled in.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
public class NotificationMarketplaceEventStarted : GuiNotification
{
	public NotificationMarketplaceEventStarted()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>();
		Gui.AssertNotNull(this.NotificationWindow);
	}
	public StaticString EventName { get; private set; }
	public StaticString Target { get; private set; }
	/// <summary>
	/// Computed on every read. A target with no GUI element is shown as its raw name. A target
	/// whose element is an ExtendedGuiElement gets its symbol prefixed to the localized title.
	/// </summary>
	public string LocalizedTarget
	{
		get
		{
			GuiElement guiElement = Gui.GetGuiElement(this.Target);
			if (guiElement == null)
			{
				return (string)this.Target;
			}
			string text = Gui.Localize(guiElement.Title);
			ExtendedGuiElement extendedGuiElement = guiElement as ExtendedGuiElement;
			if (extendedGuiElement == null)
			{
				return text;
			}
			return Gui.GetSymbolString(extendedGuiElement, true) + text;
		}
	}
	public int Duration { get; private set; }
	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventMarketplaceEventStarted eventMarketplaceEventStarted = gameEvent as EventMarketplaceEventStarted;
		if (eventMarketplaceEventStarted == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		this.EventName = eventMarketplaceEventStarted.Event.Name;
		// A snapshot of RemainingTurns at bind time; the value is not refreshed as turns pass.
		this.Duration = eventMarketplaceEventStarted.Event.RemainingTurns;
		this.Target = eventMarketplaceEventStarted.Event.Target;
		return true;
	}
	public override string GetDescription()
	{
		// The description key comes from the event's GUI entry rather than from this
		// notification's entry: {0} is the target and {1} is the duration.
		return Gui.Localize(Gui.GetDescription(this.EventName), new object[]
		{
			this.LocalizedTarget,
			this.Duration
		});
	}
	public override string GetTitle()
	{
		// The title is nested: the event's own title is localized with the target, then placed
		// into this notification's title with the duration.
		return Gui.Localize(base.GetTitle(), new object[]
		{
			Gui.Localize(Gui.GetTitle(this.EventName), new object[]
			{
				this.LocalizedTarget
			}),
			this.Duration
		});
	}
	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.Duration = serializer.SerializeAttribute<int>("Duration", this.Duration);
		// EventName is stored under the key "ItemName", so existing saves depend on that key
		// staying unchanged.
		this.EventName = serializer.SerializeAttribute<StaticString>("ItemName", this.EventName);
		this.Target = serializer.SerializeAttribute<StaticString>("Target", this.Target);
	}
}
