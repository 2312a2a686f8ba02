/*
 * Fleet event recording the start and goal node positions of a fleet's trip through a portal.
 */
using Cyrotor.Unity.Game;

public class EventFleetUsedPortal : EventOnFleet
{
  public EventFleetUsedPortal(Empire empire, Fleet fleet, NodePosition startPosition, NodePosition goalPosition) : base(empire, fleet)
  {
    this.StartPosition = startPosition;
    this.GoalPosition = goalPosition;
  }

  public NodePosition StartPosition { get; private set; }

  public NodePosition GoalPosition { get; private set; }
}
