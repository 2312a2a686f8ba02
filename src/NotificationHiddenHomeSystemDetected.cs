/*
 * Reports a hidden home system detected on a game node, with texts that differ when the system
 * belongs to the notified empire. Bind records whether the colonized system's empire is the
 * event's empire, and that flag is saved. GuiElement appends "Mine" or "Theirs" to the type name
 * to pick the element, and its title and description are filled with the highlighted node name and
 * the instigator.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationHiddenHomeSystemDetected : NotificationOnGameNode
{
	private ExtendedGuiElement specificGuiElement;

	private bool isMySystem;

	public override ExtendedGuiElement GuiElement
	{
		get
		{
			// Rebuilt on every access from the saved flag: when isMySystem is true the key is
			// "NotificationHiddenHomeSystemDetectedMine", otherwise it ends in "Theirs".
			return Gui.GetExtendedGuiElement((StaticString)(GetType().ToString() + ((!isMySystem) ? "Theirs" : "Mine")));
		}
	}

	public NotificationHiddenHomeSystemDetected()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
		AddLifeIfTurnIsPending();
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventHiddenHomeSystemDetected eventHiddenHomeSystemDetected = gameEvent as EventHiddenHomeSystemDetected;
		if (eventHiddenHomeSystemDetected == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		// Compares the owner of the colonized system with the empire the event is for.
		isMySystem = (eventHiddenHomeSystemDetected.ColonizedStarSystem.Empire == eventHiddenHomeSystemDetected.Empire);
		return true;
	}

	public override string GetTitle()
	{
		return Gui.Localize(GuiElement.Title, Gui.HighlightText(base.GameNode.LocalizedName), InstigatorToString);
	}

	public override string GetDescription()
	{
		return Gui.Localize(GuiElement.Description, Gui.HighlightText(base.GameNode.LocalizedName), InstigatorToString);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		isMySystem = serializer.SerializeElement("IsMySystem", isMySystem);
	}
}
