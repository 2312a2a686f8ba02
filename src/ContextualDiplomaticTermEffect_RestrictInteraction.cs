/*
 * Implements an effect configured from XML with a duration, a simulation property name and a
 * description key. It restricts interaction between two empires for a number of turns scaled by
 * game speed. Applying it writes the scaled duration as the base value of the named property on
 * the choosing empire's diplomatic object for the other empire, then refreshes the choosing
 * empire. It also records an active contextual effect on both empires. Those records use the
 * "WithoutDuration" and "WithoutDurationInverted" variants of the description key.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class ContextualDiplomaticTermEffect_RestrictInteraction : ContextualDiplomaticTermEffect
{
    /// <summary>
    /// Unscaled turn count from XML; both methods multiply it by the choosing empire's game speed
    /// multiplier.
    /// </summary>
    [XmlAttribute]
    public int Duration { get; private set; }

    [XmlIgnore]
    public StaticString PropertyName { get; private set; }

    /// <summary>
    /// XML-facing string proxy for PropertyName that converts between string and StaticString in
    /// both directions.
    /// </summary>
    [XmlAttribute("PropertyName")]
    public string XmlSerializablePropertyName
    {
        get { return this.PropertyName; }
        private set { this.PropertyName = value; }
    }

    [XmlIgnore]
    public StaticString Description { get; private set; }

    [XmlAttribute("Description")]
    public string XmlSerializableDescription
    {
        get { return this.Description; }
        private set { this.Description = value; }
    }

    public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice,
       Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
    {
        float gameSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        // Rounded up for display: Duration 3 at multiplier 1.5 gives 4.5, shown as 5.
        int duration = (int)System.Math.Ceiling(Duration * gameSpeedMultiplier);

        string string1 = string.Format(AgeLocalizer.Instance.LocalizeString(this.Description), duration);
        effectDescriptions.Add(string1);
    }

    public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
    {
        DepartmentOfForeignAffairs empireAgency = empireWithChoice.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(empireAgency);

        SimulationObjectWrapper simulationObjectWrapper = empireAgency.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
        // When the diplomatic object is missing, the method logs and returns before any property
        // is set or any effect is recorded.
        if (simulationObjectWrapper == null)
        {
            Game.LogError("Could not retrieve DiplomaticEmpire between Empires {0} and {1}", new object[]
            {
                empireWithChoice.Index,
                otherEmpire.Index
            });
            return;
        }


        float gameSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        // Not rounded: 4.5 is stored as the property's base value, and the (int) casts below
        // truncate it to 4 for both recorded effects.
        float duration = (float)(this.Duration*gameSpeedMultiplier);

        simulationObjectWrapper.SetPropertyBaseValue(this.PropertyName, duration);
        // Only the choosing empire is refreshed after the base value change.
        empireWithChoice.Refresh();

        DepartmentOfForeignAffairs agency = empireWithChoice.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(agency);
        string description = AgeLocalizer.Instance.LocalizeString(this.Description+"WithoutDuration");
        description = ContextualDiplomaticExchange.Format(empireWithChoice, otherEmpire, context, description);

        // The choosing empire's record uses the plain variant; the other empire's record below
        // uses the Inverted variant of the same key.
        agency.AddActiveContextualEffect(otherEmpire, ActiveContextualDiplomacyEffectType.InteractionRestriction, description,(int) duration);

        DepartmentOfForeignAffairs otherEmpireAgency = otherEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(otherEmpireAgency);
        description = AgeLocalizer.Instance.LocalizeString(this.Description + "WithoutDurationInverted");
        description = ContextualDiplomaticExchange.Format(empireWithChoice, otherEmpire, context, description);

        otherEmpireAgency.AddActiveContextualEffect(empireWithChoice, ActiveContextualDiplomacyEffectType.InteractionRestriction, description, (int)duration);
    }
}
