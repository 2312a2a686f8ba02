/*
 * Empire event raised when one empire sees another, here a minor empire, for the first time. It
 * feeds score and population systems. The seeing empire becomes the event's Empire and the seen
 * empire its Instigator, and the named accessors and the IScoreProviderEvent members all read
 * those two base values. The population event is raised with the seeing empire in all three
 * context slots. It resolves to one database definition fetched by a fixed name.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventMinorEmpireMet : EmpireEvent, IScoreProviderEvent, IPopulationEventProvider, IEventWitnessed, IPopulationEventDefinitionProvider
{
    private static readonly StaticString ReadOnlyPopulationEventDefinitionMinorMet = "PopulationPoliticalEventMinorEmpireMet";

    /// <summary>
    /// The seen empire goes in the base instigator slot, which is why EmpireWhoHasBeenSeen returns
    /// Instigator.
    /// </summary>
    public EventMinorEmpireMet(Empire empireWhoSaw, Cyrotor.Unity.Game.Empire empireWhoHasBeenSeen, IGameEntityWithVision witness) : base(empireWhoSaw, empireWhoHasBeenSeen, null)
    {
        this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empireWhoSaw, empireWhoSaw, empireWhoSaw);
        this.Witness = witness;
    }

    /// <summary>
    /// Alias over base.Instigator; nothing is stored separately.
    /// </summary>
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

    public StaticString ScoreProviderReferenceName
    {
        get
        {
            return ScoreProviderEvent.MinorEmpireMet;
        }
    }

    /// <summary>
    /// Explicit interface members return the same base values as the named accessors, so both views
    /// always agree.
    /// </summary>
    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
    {
        get
        {
            return base.Empire;
        }
    }

    Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
    {
        get
        {
            return base.Instigator;
        }
    }

    public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

    public IGameEntityWithVision Witness { get; private set; }

    /// <summary>
    /// Iterator: the database lookup runs only when enumerated, and again on every enumeration.
    /// Each enumeration yields exactly one item. A missing definition trips the assert, and the
    /// value left by TryGetValue is still yielded.
    /// </summary>
    public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
    {
        get
        {
            IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
            PopulationEventDefinition eventDefinition = null;
            bool result = eventDatabase.TryGetValue(EventMinorEmpireMet.ReadOnlyPopulationEventDefinitionMinorMet, out eventDefinition);
            Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { EventMinorEmpireMet.ReadOnlyPopulationEventDefinitionMinorMet });
            yield return eventDefinition;
        }
    }
}
