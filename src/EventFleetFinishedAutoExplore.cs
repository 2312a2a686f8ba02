/*
 * Fleet event with no payload beyond the empire and the fleet.
 */
using Cyrotor.Unity.Game;

public class EventFleetFinishedAutoExplore : EventOnFleet
{
  public EventFleetFinishedAutoExplore(Empire empire, Fleet fleet) : base(empire, fleet)
  {
  }
}
