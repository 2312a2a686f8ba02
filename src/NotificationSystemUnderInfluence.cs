/*
 * Influence-capture notification for a system under influence, with a count of remaining turns.
 * Bind copies RemainingTurns from an EventSystemUnderInfluence, logging and failing on other
 * events. The title and description read the GUI element's texts directly, with the node name and
 * the instigator as arguments.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationSystemUnderInfluence : NotificationOnSystemInfluenceCapture
{
	public int RemainingTurns { get; private set; }

	public NotificationSystemUnderInfluence()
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
		EventSystemUnderInfluence eventSystemUnderInfluence = gameEvent as EventSystemUnderInfluence;
		if (eventSystemUnderInfluence == null)
		{
			global::Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[2]
			{
				((object)this).GetType().ToString(),
				((object)gameEvent).GetType().ToString()
			});
			return false;
		}
		RemainingTurns = eventSystemUnderInfluence.RemainingTurns;
		return true;
	}

	public override string GetDescription()
	{
		// The remaining turns are passed as the third argument, after the node name and the
		// instigator.
		return global::Gui.Localize(GuiElement.Description, GameNode.LocalizedName, InstigatorToString, RemainingTurns.ToString());
	}

	public override string GetTitle()
	{
		return global::Gui.Localize(GuiElement.Title, GameNode.LocalizedName, InstigatorToString);
	}
}
