/*
 * Reports a hacking operation outcome applied on a game node. It switches to an alternate
 * description when the initiating empire is a pirate or minor empire. Bind works out that flag
 * from the event, and SerializeAttributes saves and restores it so a reloaded notification shows
 * the same text.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationHackingOperationOutcomeApplied : NotificationOnGameNode
{
	private bool instigatorIsMinorOrPirate;

	public NotificationHackingOperationOutcomeApplied()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}

		EventOnHackingOperation eventOnHackingOperation = gameEvent as EventOnHackingOperation;
		if (eventOnHackingOperation == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}

		// The initiator is looked up by its position in the game's empire list.
		Empire initiator = Gui.Game.Empires[eventOnHackingOperation.HackingOperation.EmpireIndex];
		instigatorIsMinorOrPirate = initiator is PirateEmpire || initiator is MinorEmpire;
		return true;
	}

	public override string GetDescription()
	{
		// The alternate key is the raw description with "MinorOrPirate" appended. It is filled
		// with the highlighted node name and the instigator text.
		if (instigatorIsMinorOrPirate)
			return Gui.Localize(GetRawDescription() + "MinorOrPirate", Gui.HighlightText(this.GameNode.LocalizedName), this.InstigatorToString);

		return base.GetDescription();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Stored under its own key so the flag survives without re-binding to the event.
		instigatorIsMinorOrPirate = serializer.SerializeAttribute<bool>("InstigatorIsMinorOrPirate", instigatorIsMinorOrPirate);
	}
}
