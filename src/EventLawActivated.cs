/*
 * Politics event for an activated law, whose ToString prints the raw definition Name rather than a
 * GUI title.
 */
using Cyrotor.Unity.Game;

public class EventLawActivated : EventOnPolitics
{
	public LawDefinition LawDefinition { get; private set; }

	public EventLawActivated(Cyrotor.Unity.Game.Empire empire, LawDefinition lawDefinition)
		: base(empire, lawDefinition.Politics)
	{
		this.LawDefinition = lawDefinition;
	}

	public override string ToString()
	{
		return string.Format("Law '{0}' activated.", this.LawDefinition.Name);
	}
}
