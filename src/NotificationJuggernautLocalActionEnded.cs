/*
 * Reports that a juggernaut's local action ended on a game node. Bind copies the action name,
 * which is saved as an attribute. The title names the node; the description also names the action
 * through a key derived from the action name.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class NotificationJuggernautLocalActionEnded : NotificationOnGameNode
{
	public StaticString ActionName
	{
		get;
		private set;
	}

	public NotificationJuggernautLocalActionEnded()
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
		EventJuggernautLocalActionEnded eventJuggernautLocalActionEnded = gameEvent as EventJuggernautLocalActionEnded;
		if (eventJuggernautLocalActionEnded == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		ActionName = eventJuggernautLocalActionEnded.ActionName;
		return true;
	}

	public override string GetTitle()
	{
		// The title uses the plain node name, while the description highlights it.
		return Gui.Localize(guiElement.Title, base.GameNode.LocalizedName);
	}

	public override string GetDescription()
	{
		// The action's key is "%" + ActionName + "OnGoingTitle": an action named Shield gives
		// "%ShieldOnGoingTitle". Its localized text is highlighted and passed before the
		// highlighted node name.
		return Gui.Localize(guiElement.Description, Gui.HighlightText(Gui.Localize("%" + (string)ActionName + "OnGoingTitle")), Gui.HighlightText(base.GameNode.LocalizedName));
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		ActionName = serializer.SerializeAttribute("ActionName", ActionName);
	}
}
