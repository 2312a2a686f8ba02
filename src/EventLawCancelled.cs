/*
 * The constructor reads lawDefinition.Politics, so a null law throws before the event exists, and
 * ToString shows the law's GUI title.
 */
using Cyrotor.Unity.Game;

public class EventLawCancelled : EventOnPolitics
{
	public LawDefinition LawDefinition { get; private set; }

	public EventLawCancelled(Empire empire, LawDefinition lawDefinition)
		: base(empire, lawDefinition.Politics)
	{
		this.LawDefinition = lawDefinition;
	}

	public override string ToString()
	{
		return string.Format("Law '{0}' cancelled.", Gui.GetTitle(this.LawDefinition.Name));
	}
}
