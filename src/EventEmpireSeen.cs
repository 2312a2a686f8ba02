/*
 * Signals that an empire saw an entity belonging to another empire, through a witness. Both
 * empires go to the base constructor, with null as the third argument. EmpireWhoSaw and
 * EmpireWhoHasBeenSeen return the base Empire and Instigator, so only Entity and Witness are
 * stored here.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpireSeen : EmpireEvent
{
  public EventEmpireSeen(Cyrotor.Unity.Game.Empire empireWhoSaw, Cyrotor.Unity.Game.Empire empireWhoHasBeenSeen, IGameEntity entityWhoWasSeen, IGameEntityWithVision witness) : base(empireWhoSaw, empireWhoHasBeenSeen, null)
  {
    this.Entity = entityWhoWasSeen;
    this.Witness = witness;
  }

  public IGameEntity Entity { get; private set; }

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
