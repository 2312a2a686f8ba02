/*
 * Quest condition node that succeeds when a colonized star system's defense value, rounded down,
 * is at least a required minimum. Initialize binds both inputs to their quest variables and
 * requires both to be valid. Execute reads the system's Defense simulation property and compares
 * it with the minimum.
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

public class QuestExecutionTreeCondition_HasSystemDefense : QuestExecutionTreeCondition
{
    /// <summary>
    /// Must resolve to a ColonizedStarSystem.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_ColonizedStarSystem")]
    public QuestInputArgument System { get; set; }

    /// <summary>
    /// Required integer threshold; the comparison against it is inclusive.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumDefense")]
    public QuestInputArgument MinimumDefense { get; set; }

    public QuestExecutionTreeCondition_HasSystemDefense()
        : base()
    {
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.System = serializer.SerializeElement<QuestInputArgument>("System", this.System);
        this.MinimumDefense = serializer.SerializeElement<QuestInputArgument>("MinimumDefense", this.MinimumDefense);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        // Both inputs are always bound, and initialization succeeds only when both are valid.
        this.MinimumDefense = new QuestInputArgument(this.MinimumDefense.VarName, context.RetrieveQuestVariableByName(this.MinimumDefense.VarName));

        this.System = new QuestInputArgument(this.System.VarName, context.RetrieveQuestVariableByName(this.System.VarName));
        return this.MinimumDefense.IsValid && this.System.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        int minimumDefense;

        if (!this.MinimumDefense.TryGetValue(out minimumDefense))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum defense amount !", context.QuestDefinition.Name, this.GetType().ToString());
        }

        ColonizedStarSystem system;
        // An unreadable system is only logged; the null check below then makes the result Failure.
        if (!this.System.TryGetValue(out system))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an star system!", context.QuestDefinition.Name, this.GetType().ToString());
        }

        if (system != null)
        {
            // The value is floored before the comparison. Example: a defense of 12.9 becomes 12,
            // which fails a minimum of 13 and passes a minimum of 12.
            int systemDefense = Mathf.FloorToInt(system.GetPropertyValue(SimulationProperties.StarSystem.Defense));
            if (systemDefense >= minimumDefense)
            {
                return QuestExecutionState.Success;
            }
        }

        return QuestExecutionState.Failure;
    }
}
