/*
 * Tells an empire that an attack restriction was cancelled, naming the attacker and the victim.
 * Both are passed separately from the receiving empire.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpireCancelledAttackRestriction : EmpireEvent
{
  public EventEmpireCancelledAttackRestriction(Empire empire, Empire attacker, Empire victim) : base(empire, new object[0])
  {
    this.Attacker = attacker;
    this.Victim = victim;
  }

  public Empire Attacker { get; private set; }

  public Empire Victim { get; private set; }
}
