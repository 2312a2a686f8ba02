/*
 * Game event pairing an empire with the minigame objective it secured. It is exposed as an empire
 * event through IEmpireEvent.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMinigameObjectiveSecured : GameEvent, IEmpireEvent
{
    public EventMinigameObjectiveSecured(Cyrotor.Unity.Game.Empire empire, MinigameObjective objective)
    {
        this.Empire = empire;
        this.Objective = objective;
    }

    public Cyrotor.Unity.Game.Empire Empire { get; private set; }
    public MinigameObjective Objective { get; private set; }
}
