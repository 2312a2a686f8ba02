/*
 * Fleet event with no payload beyond the empire and the fleet.
 */
using Cyrotor.Unity.Game;

public class EventFleetInvisibilityChanged : EventOnFleet
{
  public EventFleetInvisibilityChanged(Empire empire, Fleet fleet) : base(empire, fleet)
  {
  }
}
