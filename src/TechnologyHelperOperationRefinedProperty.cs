/*
 * Turns one figure held by a TechnologyHelperOperationContext into a float, and the Property
 * attribute read from XML picks which figure. GetValue maps each PropertyType to one context
 * field. The two resource cases use the one-based ResourceIndex to look up a zero-based array and
 * return 1 or 0. PostDeserialization runs after the XML is loaded and checks that ResourceIndex
 * falls in the range each resource case expects, logging an error rather than throwing.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class TechnologyHelperOperationRefinedProperty : TechnologyHelperOperationItem
{
    public TechnologyHelperOperationRefinedProperty()
    {
    }

    [XmlAttribute]
    public TechnologyHelperOperationRefinedProperty.PropertyType Property { get; private set; }

    /// <summary>
    /// Only the HasStrategic and HasLuxury cases read ResourceIndex, and it is one-based there, so
    /// the default of 0 lies outside both valid ranges.
    /// </summary>
    [DefaultValue(0)]
    [XmlAttribute]
    public int ResourceIndex { get; private set; }

    public override float GetValue(TechnologyHelperOperationContext context)
    {
        switch (this.Property)
        {
            case TechnologyHelperOperationRefinedProperty.PropertyType.HighestTechnologyTurns:
                return context.HighestTechnologyTurns;

            case TechnologyHelperOperationRefinedProperty.PropertyType.AveragePopulationTurns:
                return context.AveragePopulationTurns;

            case TechnologyHelperOperationRefinedProperty.PropertyType.AverageImprovementsTurns:
                return context.AverageImprovementsTurns;

            case TechnologyHelperOperationRefinedProperty.PropertyType.AverageHappiness:
                return context.AverageSystemHappiness;

            case TechnologyHelperOperationRefinedProperty.PropertyType.AverageFullness:
                return context.AverageSystemFullness;

            case TechnologyHelperOperationRefinedProperty.PropertyType.ProportionalTurns:
                return context.ProportionalTurns;

            case TechnologyHelperOperationRefinedProperty.PropertyType.AverageAvailableStarSystemImprovementsCount:
                return context.AverageAvailableStarSystemImprovementCount;

            case TechnologyHelperOperationRefinedProperty.PropertyType.HasStrategic:
                // ResourceIndex is one-based, so a value of 3 reads element 2; a true flag gives
                // 1f and a false flag gives 0f.
                return context.EmpireProducesStrategic[this.ResourceIndex - 1] ? 1 : 0;

            case TechnologyHelperOperationRefinedProperty.PropertyType.HasLuxury:
                return context.EmpireProducesLuxury[this.ResourceIndex - 1] ? 1 : 0;

            default:
                // Reached only by a PropertyType value outside the nine named members, such as an
                // integer cast to the enum.
                throw new NotImplementedException("SourceType");
        }
    }

    public override void PostDeserialization(Cyrotor.StaticString definitionName)
    {
        // The base setup runs first, and then the range checks. A bad index is only logged, not
        // corrected, so GetValue later reads it as it stands.
        base.PostDeserialization(definitionName);

        if (this.Property == TechnologyHelperOperationRefinedProperty.PropertyType.HasLuxury)
        {
            // Luxury indices run from 1 to 24 inclusive, so 24 reads EmpireProducesLuxury[23].
            if (this.ResourceIndex < 1 || this.ResourceIndex > 24)
            {
                Data.LogError("{0} of {1} has an invalid ResourceIndex (must be between 1 and 24)", this.GetType(), definitionName);
            }
        }

        if (this.Property == TechnologyHelperOperationRefinedProperty.PropertyType.HasStrategic)
        {
            // Strategic indices run from 1 to 6 inclusive, so 6 reads EmpireProducesStrategic[5].
            if (this.ResourceIndex < 1 || this.ResourceIndex > 6)
            {
                Data.LogError("{0} of {1} has an invalid ResourceIndex (must be between 1 and 6)", this.GetType(), definitionName);
            }
        }
    }

    /// <summary>
    /// Of these members, HasStrategic and HasLuxury are the only ones that depend on ResourceIndex.
    /// </summary>
    public enum PropertyType
    {
        HighestTechnologyTurns,
        AveragePopulationTurns,
        AverageImprovementsTurns,
        AverageHappiness,
        AverageFullness,
        ProportionalTurns,
        AverageAvailableStarSystemImprovementsCount,
        HasStrategic,
        HasLuxury
    }
}
