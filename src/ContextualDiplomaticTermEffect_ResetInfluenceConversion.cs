/*
 * Implements a diplomatic term effect that zeroes the influence conversion progress the choosing
 * empire has made on the other empire's star systems. It then registers a pressure effect through
 * the choosing empire's foreign affairs agency. The pressure effect definition is looked up by a
 * fixed key and cached. The description path and the apply path both assert that the definition
 * exists and is turn-based. The description scales that definition's duration by the choosing
 * empire's game speed multiplier.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class ContextualDiplomaticTermEffect_ResetInfluenceConversion : ContextualDiplomaticTermEffect, IDiplomaticPressureEffectProvider
{
    /// <summary>
    /// Key looked up in the DiplomaticPressureEffectDefinition database; when it is missing, the
    /// getter logs an error and returns whatever the lookup left in the cache.
    /// </summary>
    static readonly StaticString DiplomaticPressureEffectDefinitionName = new StaticString("ZeroInfluenceConversion");

    /// <summary>
    /// Lazily filled cache. While it is null, every access to the property repeats the database
    /// lookup.
    /// </summary>
    private DiplomaticPressureEffectDefinition diplomaticPressureEffectDefinition;

    /// <summary>
    /// Localization key whose text receives the scaled turn count as format argument {0}.
    /// </summary>
    private StaticString effectDescription = new StaticString("%ContextualDiplomacyResetandFreezeInfluenceEffects");

    [XmlIgnore]
    public DiplomaticPressureEffectDefinition DiplomaticPressureEffectDefinition
    {
        get
        {
            if (this.diplomaticPressureEffectDefinition == null)
            {
                IDatabase<DiplomaticPressureEffectDefinition> database = Databases.GetDatabase<DiplomaticPressureEffectDefinition>();
                // TryGetValue writes its out result straight into the cache field, so a successful
                // lookup caches the definition with no separate assignment.
                if (!database.TryGetValue(DiplomaticPressureEffectDefinitionName, out diplomaticPressureEffectDefinition))
                {
                    Data.LogError("Could not retrieve DiplomaticPressureEffectDefinition {0}", new object[]
                    {
                        DiplomaticPressureEffectDefinitionName
                    });
                }
            }
            return this.diplomaticPressureEffectDefinition;
        }
    }

    public override void FillEffectDescriptions(ContextualDiplomaticExchange exchange, ContextualDiplomaticTermChoice choice, Empire empireWithChoice,
        Empire otherEmpire, IGameEntity context, List<string> effectDescriptions)
    {
        Game.AssertNotNull(this.DiplomaticPressureEffectDefinition);
        Game.Assert(this.DiplomaticPressureEffectDefinition is DiplomaticPressureEffectDefinition_Turns,
            "{0} DiplomaticPressureEffects must be of type DiplomaticPressureEffectDefinition_Turns. {1} isn't.",
            new object[] {GetType(), DiplomaticPressureEffectDefinition.Name});

        // The multiplier is read from the choosing empire, so the shown duration follows that
        // empire's game speed.
        float gameSpeedMultiplier = empireWithChoice.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        // Ceiling rounds a fractional turn up: Duration 10 at multiplier 1.25 gives 12.5, shown as
        // 13; at multiplier 1.5 it gives exactly 15.
        int duration = (int)System.Math.Ceiling(((DiplomaticPressureEffectDefinition_Turns)DiplomaticPressureEffectDefinition).Duration * gameSpeedMultiplier);
        string string1 = string.Format(AgeLocalizer.Instance.LocalizeString(effectDescription), duration);
        effectDescriptions.Add(string1);
    }

    public override void ApplyEffect(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context)
    {
        Game.AssertNotNull(this.DiplomaticPressureEffectDefinition);
        Game.Assert(this.DiplomaticPressureEffectDefinition is DiplomaticPressureEffectDefinition_Turns,
            "{0} DiplomaticPressureEffects must be of type DiplomaticPressureEffectDefinition_Turns. {1} isn't.",
            new object[] {GetType(), DiplomaticPressureEffectDefinition.Name});


        DepartmentOfTheInterior agency = otherEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(agency);
        for (int i = 0; i < agency.ColonizedStarSystems.Count; ++i)
        {
            ColonizedStarSystem colonizedStarSystem = agency.ColonizedStarSystems[i];
            Game.AssertNotNull(colonizedStarSystem);
            // Systems that are not mid-conversion have no progress to reset.
            if (colonizedStarSystem.IsBeingConverted == false)
            {
                continue;
            }

            // Only conversion driven by a system of the choosing empire is reset. Conversion by
            // third empires, or with no influencing system, is left as it is.
            if (colonizedStarSystem.SystemWhichInfluences == null || colonizedStarSystem.SystemWhichInfluences.Empire!=empireWithChoice)
            {
                continue;
            }

            colonizedStarSystem.SetInfluenceConversionProgress(empireWithChoice, 0.0f);
        }

        DepartmentOfForeignAffairs agency2 = empireWithChoice.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(agency2);
        // Passes this object as the pressure effect provider, with both empires as arguments. This
        // runs after the reset loop, so the pressure effect starts from zeroed progress.
        agency2.ApplyDiplomaticPressureEffect(this, new object[] {empireWithChoice, otherEmpire});

    }



}
