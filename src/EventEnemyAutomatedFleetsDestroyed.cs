/*
 * Reports automated fleets of a victim empire destroyed at a node. The victim and the node go to
 * the base event, and the event also keeps a fleet count and a money amount.
 */
using Cyrotor.Unity.Game;

public class EventEnemyAutomatedFleetsDestroyed : EventOnGameNode
{
  public EventEnemyAutomatedFleetsDestroyed(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire victimEmpire, GameNode gameNode, int fleetCount, float moneyReceived) : base(empire, victimEmpire, gameNode)
  {
    this.FleetCount = fleetCount;
    this.MoneyReceived = moneyReceived;
  }

  public int FleetCount { get; private set; }

  public float MoneyReceived { get; private set; }
}
