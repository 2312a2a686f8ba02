/*
 * Empire event that records a minigame GUID and a team name, both stored unchanged from the
 * constructor.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMetaplotBegun : EmpireEvent
{

	public GameEntityGUID MinigameGUID { get; private set; }
	public StaticString TeamName { get; private set; }

	public EventMetaplotBegun(Empire empire, GameEntityGUID minigameGUID, StaticString teamName)
        : base(empire)
    {
		MinigameGUID = minigameGUID;
		TeamName = teamName;
	}

}
