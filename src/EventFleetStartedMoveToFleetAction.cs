/*
 * Fleet event carrying nothing beyond the empire and the fleet.
 */
using Cyrotor.Unity.Game;

public class EventFleetStartedMoveToFleetAction : EventOnFleet
{
  public EventFleetStartedMoveToFleetAction(Empire empire, Fleet fleet) : base(empire, fleet)
  {
  }
}
