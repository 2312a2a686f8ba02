/*
 * Signals that one empire met another, through a witnessing entity. The seen empire goes to the
 * base in its argument array, and the two empire accessors read the base Instigator and Empire
 * rather than fields stored here.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpireMet : EmpireEvent
{
  public EventEmpireMet(Empire empireWhoSaw, Cyrotor.Unity.Game.Empire empireWhoHasBeenSeen, IGameEntityWithVision witness) : base(empireWhoSaw, new object[] { empireWhoHasBeenSeen })
  {
    this.Witness = witness;
  }

  public Cyrotor.Unity.Game.Empire EmpireWhoHasBeenSeen
  {
    get
    {
      return base.Instigator;
    }
  }

  public Cyrotor.Unity.Game.Empire EmpireWhoSaw
  {
    get
    {
      return base.Empire;
    }
  }

  public IGameEntityWithVision Witness { get; private set; }
}
