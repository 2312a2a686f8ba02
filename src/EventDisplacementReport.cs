/*
 * Reports what displacing a colonized system destroyed: improvement definitions and population
 * counts keyed by static name. The event is placed on the displaced system's node.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventDisplacementReport : EventOnGameNode
{
  /// <summary>
  /// displacedSystem is dereferenced in the base call, so a null system throws before any property
  /// is set. The list and dictionary are stored by reference, not copied.
  /// </summary>
  public EventDisplacementReport(Empire empire, ColonizedStarSystem displacedSystem, List<StarSystemImprovementDefinition> destroyedImprovements, Dictionary<StaticString, int> destroyedPopulations) : base(empire, displacedSystem.Node)
  {
    this.ColonizedStarSystem = displacedSystem;
    this.DestroyedImprovements = destroyedImprovements;
    this.DestroyedPopulations = destroyedPopulations;
  }

  public ColonizedStarSystem ColonizedStarSystem { get; private set; }

  public List<StarSystemImprovementDefinition> DestroyedImprovements { get; private set; }

  public Dictionary<StaticString, int> DestroyedPopulations { get; private set; }
}
