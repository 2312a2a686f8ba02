using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The tutorial keys the empire holds changed; the event keeps a copy of them.
/// </summary>
public class EventTutorialKeysChanged : EmpireEvent
{
	private readonly TutorialKey[] keys;

	public EventTutorialKeysChanged(Empire empire, TutorialKey[] keys) : base(empire)
	{
		this.keys = (keys != null) ? (TutorialKey[])keys.Clone() : new TutorialKey[0];
	}

	public TutorialKey[] GetKeys()
	{
		return this.keys;
	}
}
