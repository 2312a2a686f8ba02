/*
 * Quest condition node that succeeds when an empire's population includes at least a given number
 * of distinct affinities, each with one or more units, over the whole empire, one star system or
 * one colonized planet. Initialize binds the empire, the minimum and the optional location to
 * their quest variables. Execute resolves the population owner the same way the population amount
 * condition does, then counts the non-empty entries of its PopulationsByAffinity. Any path that
 * does not reach a successful comparison returns Failure.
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
public class QuestExecutionTreeCondition_HasPopulationDiversity : QuestExecutionTreeCondition
{
    /// <summary>
    /// Optional; a StarSystemNode or a Planet, and null means counting across the whole empire.
    /// </summary>
    [DefaultValue((string)null)]
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
    public QuestInputArgument Location { get; set; }

    /// <summary>
    /// Required, and read as a float, so a fractional minimum such as 2.5 needs three affinities.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    public QuestInputArgument MinimumAmount { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    public QuestExecutionTreeCondition_HasPopulationDiversity()
        : base()
    {
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
        this.Location = serializer.SerializeElement<QuestInputArgument>("Location", this.Location);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        if (this.Location != null)
        {
            this.Location = new QuestInputArgument(this.Location.VarName, context.RetrieveQuestVariableByName(this.Location.VarName));
            if (!this.Location.IsValid)
            {
                return false;
            }
        }

        // The empire and the minimum are always bound and both must be valid; the location was
        // checked first and can stop initialization earlier.
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
        return this.Empire.IsValid && this.MinimumAmount.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire = null;
        // An unreadable empire is only logged; empire stays null, so the method ends in Failure
        // below.
        if (!this.Empire.TryGetValue(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", context.QuestDefinition.Name, this.GetType().ToString());
        }

        float minimumAmount;
        // The minimum is the one input whose failure returns at once.
        if (!this.MinimumAmount.TryGetValue(out minimumAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        if (empire != null)
        {
            StarSystemNode node = null;
            Planet planet = null;

            // For a location of neither type the error is logged and both stay null, so the whole
            // empire is counted.
            if (this.Location != null && !this.Location.TryGetValue(out node) && !this.Location.TryGetValue(out planet))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location. The variable must contain either a star system node or a planet.", context.QuestDefinition.Name, this.GetType().ToString());
            }

            var doi = empire.GetAgency<DepartmentOfTheInterior>();
            if (doi != null)
            {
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

                if (populationOwner != null)
                {
                    float numCultures = 0;
                    // Affinities with zero units are skipped. Example: entries A=3, B=0 and C=1
                    // give 2.
                    foreach (Population pop in populationOwner.PopulationsByAffinity.Values)
                    {
                        if (pop.Count > 0)
                        {
                            numCultures += 1;
                        }
                    }

                    // The comparison is inclusive, so a minimum of 2 is met by exactly two
                    // affinities.
                    if (numCultures >= minimumAmount)
                    {
                        return QuestExecutionState.Success;
                    }
                }
                else
                {
                    // A location the empire has not colonized is logged and falls through to
                    // Failure.
                    Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location. Could not find population on the provided location.", context.QuestDefinition.Name, this.GetType().ToString());
                }
            }
        }

        return QuestExecutionState.Failure;
    }
}
