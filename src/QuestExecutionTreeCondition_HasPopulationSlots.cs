/*
 * Quest condition node that succeeds when a star system or colonized planet held by an empire has
 * at least a given number of free population slots. Initialize binds all three inputs to their
 * quest variables, and each must be valid. Execute reads them, takes the location as a GameNode or
 * a Planet, and computes free slots as the maximum population minus the current count. A missing
 * empire or location is logged and ends in Failure.
 */
using System;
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
public class QuestExecutionTreeCondition_HasPopulationSlots : QuestExecutionTreeCondition
{
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumSlots")]
    public QuestInputArgument MinimumSlots { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Location")]
    public QuestInputArgument Location { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    public QuestExecutionTreeCondition_HasPopulationSlots()
        : base()
    {
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.MinimumSlots = serializer.SerializeElement<QuestInputArgument>("MinimumSlots", this.MinimumSlots);
        this.Location = serializer.SerializeElement<QuestInputArgument>("Location", this.Location);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        // All three inputs are bound unconditionally, and each must be valid.
        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        this.MinimumSlots = new QuestInputArgument(this.MinimumSlots.VarName, context.RetrieveQuestVariableByName(this.MinimumSlots.VarName));
        this.Location = new QuestInputArgument(this.Location.VarName, context.RetrieveQuestVariableByName(this.Location.VarName));
        return this.Empire.IsValid && this.MinimumSlots.IsValid && this.Location.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire = null;
        int minimumSlots;
        // The node is typed as GameNode here, and only its NodePosition is used.
        GameNode node = null;
        Planet planet = null;

        if (!this.Empire.TryGetValue(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", context.QuestDefinition.Name, this.GetType().ToString());
        }

        if (!this.MinimumSlots.TryGetValue(out minimumSlots))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", context.QuestDefinition.Name, this.GetType().ToString());
        }

        // The node is tried before the planet; when the node read succeeds, the planet read is
        // skipped.
        if (!this.Location.TryGetValue(out node) && !this.Location.TryGetValue(out planet))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid location. The variable must contain either a star system node or a planet.", context.QuestDefinition.Name, this.GetType().ToString());
        }

        // Both an empire and one of the two location kinds are needed; otherwise the result is
        // Failure.
        if (empire != null && (node != null || planet != null))
        {
            var doi = empire.GetAgency<DepartmentOfTheInterior>();

            if (doi != null)
            {
                int slotsAvailable = 0;

                // A node takes priority over a planet. Example: a maximum of 8 and a current count
                // of 5 give 3 free slots, which meets a minimum of 3.
                if (node != null)
                {
                    ColonizedStarSystem starsystem = doi.GetStarSystem(node.NodePosition);
                    if (starsystem != null)
                    {
                        slotsAvailable = starsystem.MaximumPopulationCount - starsystem.PopulationCount;
                    }
                }
                else
                {
                    ColonizedPlanet colonizedPlanet = planet.GetColonizedPlanet(empire, false);
                    if (colonizedPlanet != null)
                    {
                        slotsAvailable = colonizedPlanet.MaxPopulation - colonizedPlanet.PopulationCount;
                    }
                }

                // A location that is not colonized leaves slotsAvailable at 0, which still
                // succeeds when the minimum is 0 or less.
                if (slotsAvailable >= minimumSlots)
                {
                    return QuestExecutionState.Success;
                }
            }
        }

        return QuestExecutionState.Failure;
    }
}
