/*
 * Game-level event built without a receiving empire. Its only payload is the eliminated empire.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpireEliminated : GameEvent
{
  public EventEmpireEliminated(Cyrotor.Unity.Game.Empire eliminatedEmpire)
  {
    this.EliminatedEmpire = eliminatedEmpire;
  }

  public Cyrotor.Unity.Game.Empire EliminatedEmpire { get; private set; }
}
