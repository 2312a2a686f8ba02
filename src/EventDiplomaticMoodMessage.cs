using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// Another empire (the instigator) sends the empire a mood message, by localization key.
/// </summary>
public class EventDiplomaticMoodMessage : EmpireEvent
{
	public EventDiplomaticMoodMessage(Empire empire, Empire instigator, StaticString moodMessageID) : base(empire, instigator, new object[] { moodMessageID })
	{
		this.MoodMessageID = moodMessageID;
	}

	public StaticString MoodMessageID { get; private set; }
}
