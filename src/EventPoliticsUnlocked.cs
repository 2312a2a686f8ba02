/// <summary>
/// Event on a politics definition; its text form names the politics as unlocked.
/// </summary>
public class EventPoliticsUnlocked : EventOnPolitics
{
	public EventPoliticsUnlocked(Cyrotor.Unity.Game.Empire empire, PoliticsDefinition politics) : base(empire, politics)
	{
	}

	public override string ToString()
	{
		return string.Format("Politics '{0}' unlocked.", this.Politics);
	}
}
