/*
 * Politics event for a law, which passes the law's Politics to the base and whose ToString uses
 * the law's GUI title.
 */
using Cyrotor.Unity.Game;

public class EventLawAbrogated : EventOnPolitics
{
	public LawDefinition LawDefinition { get; private set; }

	public EventLawAbrogated(Empire empire, LawDefinition lawDefinition)
		: base(empire, lawDefinition.Politics)
	{
		this.LawDefinition = lawDefinition;
	}

	public override string ToString() {
		return string.Format("Law '{0}' abrogated by player.", Gui.GetTitle(this.LawDefinition.Name));
	}
}
