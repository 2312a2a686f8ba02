/*
 * Empire event announcing a newly active government. It raises population reactions with the
 * empire in all three roles of the raising context.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventGovernmentStarted : EmpireEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
  public EventGovernmentStarted(Empire empire, ActiveGovernment newGovernment) : base(empire, new object[0])
  {
    this.ActiveGovernment = newGovernment;
    this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
  }

  public ActiveGovernment ActiveGovernment { get; private set; }

  public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

  /// <summary>
  /// These definitions come directly from the active government's definition rather than from a
  /// database lookup, so a null government or definition throws when this property is read.
  /// </summary>
  public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
  {
    get
    {
      return this.ActiveGovernment.Definition.PopulationEventDefinitions;
    }
  }

  public override string ToString()
  {
    return string.Format("[TBD] Government successfully changed to {0}.", this.ActiveGovernment.Definition.Name);
  }
}
