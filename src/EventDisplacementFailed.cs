/*
 * Records that moving a colonized star system to a special node failed. The target node goes to
 * the base event and is also kept as a typed property.
 */
using Cyrotor.Unity.Game;

public class EventDisplacementFailed : EventOnGameNode
{
  public EventDisplacementFailed(Empire empire, ColonizedStarSystem systemToDisplace, SpecialNode targetNode) : base(empire, targetNode)
  {
    this.ColonizedStarSystem = systemToDisplace;
    this.TargetNode = targetNode;
  }

  public ColonizedStarSystem ColonizedStarSystem { get; private set; }

  public SpecialNode TargetNode { get; private set; }
}
