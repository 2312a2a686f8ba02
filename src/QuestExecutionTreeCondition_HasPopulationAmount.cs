/*
 * Quest condition node that succeeds when the number of population units an empire holds lies
 * within an inclusive minimum–maximum range, over the whole empire, one star system or one
 * colonized planet. Initialize binds each configured argument to the quest variable of the same
 * name. Execute then reads those values and picks the population owner from the location. It
 * counts either all units, one affinity, or every unit outside that affinity when the value starts
 * with "!", optionally adds the star system's spaceport, and compares the total with the bounds.
 * PostDeserialization only logs when both bounds are absent.
 */
using System;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Version 1 is the version in which MaximumAmount is serialized; SerializeElements reads it only
/// when the provider reports version 1 or later.
/// </summary>
[SerializationVersion(1)]
public class QuestExecutionTreeCondition_HasPopulationAmount : QuestExecutionTreeCondition
{
    /// <summary>
    /// Optional inclusive upper bound; when null, Execute uses int.MaxValue, so no upper limit
    /// applies.
    /// </summary>
    [DefaultValue((string)null)]
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumAmount")]
    public QuestInputArgument MaximumAmount { get; set; }

    /// <summary>
    /// Optional; must resolve to a StarSystemNode or a Planet, and when null the whole empire's
    /// population is counted.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
    [DefaultValue((string)null)]
    public QuestInputArgument Location { get; set; }

    /// <summary>
    /// Optional inclusive lower bound; when null, Execute uses -1, so any count of zero or more
    /// meets it.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    [DefaultValue((string)null)]
    public QuestInputArgument MinimumAmount { get; set; }

    /// <summary>
    /// Optional affinity name; a value longer than one character that starts with "!" selects every
    /// population except that affinity.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PopulationAffinity")]
    [DefaultValue((string)null)]
    public QuestInputArgument PopulationAffinity { get; set; }

    /// <summary>
    /// When false, which is the default, the spaceport population of a matching star system is
    /// added to the count.
    /// </summary>
    [DefaultValue(false)]
    [XmlAttribute]
    public bool ExcludeSpaceport { get; set; }

    /// <summary>
    /// Treated as required: Initialize always binds it, and Execute fails if it does not yield a
    /// non-null Empire.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    public QuestExecutionTreeCondition_HasPopulationAmount()
        : base()
    {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.ExcludeSpaceport = serializer.SerializeAttribute<bool>("ExcludeSpaceport", this.ExcludeSpaceport);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
        this.PopulationAffinity = serializer.SerializeElement<QuestInputArgument>("PopulationAffinity", this.PopulationAffinity);
        this.Location = serializer.SerializeElement<QuestInputArgument>("Location", this.Location);

        // Data written at version 0 carries no MaximumAmount element, so it stays null and no
        // upper bound applies.
        uint version = versionProvider.GetVersionNumber();
        if (version >= 1)
        {
            this.MaximumAmount = serializer.SerializeElement<QuestInputArgument>("MaximumAmount", this.MaximumAmount);
        }
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        // Each present argument is rebuilt from its VarName and the value the context holds under
        // that name; the first invalid one stops initialization with false.
        if (this.PopulationAffinity != null)
        {
            this.PopulationAffinity = new QuestInputArgument(this.PopulationAffinity.VarName, context.RetrieveQuestVariableByName(this.PopulationAffinity.VarName));
            if (!this.PopulationAffinity.IsValid)
            {
                return false;
            }
        }

        if (this.MinimumAmount != null)
        {
            this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
            if (!this.MinimumAmount.IsValid)
            {
                return false;
            }
        }

        if (this.MaximumAmount != null)
        {
            this.MaximumAmount = new QuestInputArgument(this.MaximumAmount.VarName, context.RetrieveQuestVariableByName(this.MaximumAmount.VarName));
            if (!this.MaximumAmount.IsValid)
            {
                return false;
            }
        }

        if (this.Location != null)
        {
            this.Location = new QuestInputArgument(this.Location.VarName, context.RetrieveQuestVariableByName(this.Location.VarName));
            if (!this.Location.IsValid)
            {
                return false;
            }
        }

        // The empire is resolved last and without a null guard, so it is treated as mandatory; its
        // validity is the final result.
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        return this.Empire.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire = null;
        // The empire is the only input whose failure ends execution at once; the other bad inputs
        // are logged and their defaults are kept.
        if (!this.Empire.TryGetValue(out empire) || empire == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        int minimumAmount = -1;
        if (this.MinimumAmount != null && !this.MinimumAmount.TryGetValue(out minimumAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", context.QuestDefinition.Name, this.GetType().ToString());
        }

        int maximumAmount = int.MaxValue;
        if (this.MaximumAmount != null && !this.MaximumAmount.TryGetValue(out maximumAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid maximum amount !", context.QuestDefinition.Name, this.GetType().ToString());
        }

        // An empty affinity means count everything. Example: "!Foo" gives invert = true and
        // affinity "Foo", while a lone "!" has length 1 and is used as the affinity name as it
        // stands.
        StaticString populationAffinity = StaticString.Empty;
        bool invert = false;
        if (this.PopulationAffinity != null)
        {
            string populationAffinityValue = null;
            if (!this.PopulationAffinity.TryGetValue(out populationAffinityValue))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid population affinity !", context.QuestDefinition.Name, this.GetType().ToString());
            }
            else if (populationAffinityValue != null && populationAffinityValue.Length > 1 && populationAffinityValue.StartsWith("!"))
            {
                invert = true;
                populationAffinity = populationAffinityValue.Substring(1);
            }
            else
            {
                populationAffinity = populationAffinityValue;
            }
        }

        StarSystemNode node = null;
        Planet planet = null;
        // StarSystemNode is tried first, then Planet. If neither matches, the error is logged and
        // both stay null, so the count falls back to the whole empire.
        if (this.Location != null && !this.Location.TryGetValue(out node) && !this.Location.TryGetValue(out planet))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location. The variable must contain either a star system node or a planet.", context.QuestDefinition.Name, this.GetType().ToString());
        }

        var doi = empire.GetAgency<DepartmentOfTheInterior>();

        if (doi == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire (no DepartmentOfTheInterior)!", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        // Every count below comes from this owner: the empire's star system at the node position,
        // the empire's colonized planet, or the department itself for an empire-wide total.
        IPopulationOwner<Population> populationOwner = null;
        if (node != null)
        {
            // starsystem
            populationOwner = doi.GetStarSystem(node.NodePosition);
        }
        else if (planet != null)
        {
            // colonized planet
            populationOwner = planet.GetColonizedPlanet(empire, false);
        }
        else
        {
            // entire empire
            populationOwner = doi;
        }
        // A location the empire has not colonized yields null here, and the condition fails.
        if (populationOwner == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location. Could not find population on the provided location.", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        int populationAmount = 0;

        if (StaticString.IsNullOrEmpty(populationAffinity))
        {
            populationAmount = populationOwner.PopulationCount;
        }
        else
        {
            Population popByAffinity = populationOwner.GetPopulationByAffinity(populationAffinity);
            if (popByAffinity != null)
            {
                populationAmount = popByAffinity.Count;
            }

            // The inverted count is the total minus the affinity's count. Example: 10 units of
            // which 3 have the affinity give 7; with no such population the full 10 counts.
            if (invert)
            {
                populationAmount = populationOwner.PopulationCount - populationAmount;
            }
        }

        if (!this.ExcludeSpaceport)
        {
            // Only a ColonizedStarSystem owner has a spaceport to add, so counts for a planet or
            // for the whole empire are left unchanged here.
            ColonizedStarSystem colonizedStarSystem = populationOwner as ColonizedStarSystem;
            if (colonizedStarSystem != null)
            {
                if (colonizedStarSystem.Spaceport != null)
                {
                    if (StaticString.IsNullOrEmpty(populationAffinity))
                    {
                        populationAmount += colonizedStarSystem.Spaceport.PopulationCount;
                    }
                    else
                    {
                        Population popByAffinity = colonizedStarSystem.Spaceport.GetPopulationByAffinity(populationAffinity);
                        if (popByAffinity != null)
                        {
                            // The same rules apply to the spaceport. Example: a spaceport of 4
                            // units with 1 of the affinity adds 1 normally and 3 when inverted.
                            if (invert)
                            {
                                populationAmount += colonizedStarSystem.Spaceport.PopulationCount - popByAffinity.Count;
                            }
                            else
                            {
                                populationAmount += popByAffinity.Count;
                            }
                        }
                        else if (invert)
                        {
                            // the planet's spaceport doesn't have a population that matches the affinity, so = 0
                            // the only matching pops are on the planet
                            // if we're excluding that population, then the spaceport's population does match
                            populationAmount += colonizedStarSystem.Spaceport.PopulationCount;
                        }
                    }
                }
            }
        }

        // Both bounds are inclusive. Example: with minimum 5 and maximum 8, a count of 8 succeeds
        // and 9 fails.
        if (populationAmount >= minimumAmount && populationAmount <= maximumAmount)
        {
            return QuestExecutionState.Success;
        }

        return QuestExecutionState.Failure;
    }

    public override void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition = null)
    {
        base.PostDeserialization(questDefinition, stepDefinition, objectiveSetDefinition);

        // This only logs and keeps the node; Execute then uses its defaults of -1 and
        // int.MaxValue.
        if (this.MinimumAmount == null && this.MaximumAmount == null)
        {
            Quest.LogError("[Quests] in quest {0}, step {1} contains a {2} node with no minimum/maximum!", questDefinition.Name, stepDefinition.Name, this.GetType().ToString());
        }
    }
}
