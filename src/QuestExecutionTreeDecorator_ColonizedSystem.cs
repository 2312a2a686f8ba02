/*
 * Waits for colony-established events and succeeds on the first one whose colonized star system
 * passes three optional checks: a state filter (colony or ghost), a target system node and a
 * system type. It then writes the system node, the colonized star system and its first colonized
 * planet to the configured output variables. Initialize binds each configured argument to the
 * quest variable of the same name and fails the node if a binding is invalid. No counter is kept,
 * so any matching event ends the wait. StateFilter is serialized as an attribute and the arguments
 * as elements, each gated by the version of the saved data.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Wait until an event giving the characteristics of the colonized system is raised and saves the characteristics in the variable.
/// </summary>
[SerializationVersion(3)]
public class QuestExecutionTreeDecorator_ColonizedSystem : QuestExecutionTreeDecorator_EmpireEvent<EventColonyEstablished>
{
    #region QuestElement Implementation
    /// <summary>
    /// With None, the default, every state is accepted. OnlyColony and OnlyGhost keep the node
    /// Running when the system is in any other state.
    /// </summary>
    [XmlAttribute(AttributeName = "ColonyStateFilter", Type = typeof(QuestExecutionTreeDecorator_ColonizedSystem.ColonyStateFilter))]
    [DefaultValue(QuestExecutionTreeDecorator_ColonizedSystem.ColonyStateFilter.None)]
    public QuestExecutionTreeDecorator_ColonizedSystem.ColonyStateFilter StateFilter { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_System")]
    [DefaultValue(null)]
    public QuestInputArgument TargetSystem { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_SystemType")]
    [DefaultValue(null)]
    public QuestInputArgument SystemType { get; set; }

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_StarSystem")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputSystem { get; set; }

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystem")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputColonizedStarSystem { get; set; }

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedPlanet")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputColonizedPlanet { get; set; }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        uint versionNumber = versionProvider.GetVersionNumber();
        // The attribute exists from version 3 on; older data leaves StateFilter at its current
        // value, None unless something set it.
        if (versionNumber >= 3u)
        {
            this.StateFilter = serializer.SerializeAttribute<QuestExecutionTreeDecorator_ColonizedSystem.ColonyStateFilter>("StateFilter", this.StateFilter);
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.TargetSystem = serializer.SerializeElement<QuestInputArgument>("SystemName", this.TargetSystem);
        this.SystemType = serializer.SerializeElement<QuestInputArgument>("SystemType", this.SystemType);
        this.OutputSystem = serializer.SerializeElement<QuestOutputArgument>("ColonizedSystem", this.OutputSystem);
        // Version 1 data adds OutputColonizedStarSystem and version 2 adds OutputColonizedPlanet;
        // version 0 data reads only the first three elements.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
        {
            this.OutputColonizedStarSystem = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedStarSystem", this.OutputColonizedStarSystem);
        }
        if (versionNumber >= 2u)
        {
            this.OutputColonizedPlanet = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedPlanet", this.OutputColonizedPlanet);
        }
    }

    /// <inheritdoc/>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context)) //execute QuestExecutionTreeDecorator_EmpireEvent<T>::Initialize
        {
            return false;
        }
        if (this.TargetSystem != null)
        {
            // Rebinds the argument to the quest variable found by its VarName. An invalid binding
            // makes Initialize return false before the later arguments are processed.
            this.TargetSystem = new QuestInputArgument(this.TargetSystem.VarName, context.RetrieveQuestVariableByName(this.TargetSystem.VarName));
            if (!this.TargetSystem.IsValid)
            {
                return false;
            }
        }

        if (this.SystemType != null)
        {
            this.SystemType = new QuestInputArgument(this.SystemType.VarName, context.RetrieveQuestVariableByName(this.SystemType.VarName));
            if (!this.SystemType.IsValid)
            {
                return false;
            }
        }

        if (this.OutputSystem != null)
        {
            this.OutputSystem = new QuestOutputArgument(this.OutputSystem.VarName, context.RetrieveQuestVariableByName(this.OutputSystem.VarName));
            if (!this.OutputSystem.IsValid)
            {
                return false;
            }
        }

        if (this.OutputColonizedStarSystem != null)
        {
            this.OutputColonizedStarSystem = new QuestOutputArgument(this.OutputColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(this.OutputColonizedStarSystem.VarName));
            if (!this.OutputColonizedStarSystem.IsValid)
            {
                return false;
            }
        }

        if (this.OutputColonizedPlanet != null)
        {
            this.OutputColonizedPlanet = new QuestOutputArgument(this.OutputColonizedPlanet.VarName, context.RetrieveQuestVariableByName(this.OutputColonizedPlanet.VarName));
            if (!this.OutputColonizedPlanet.IsValid)
            {
                return false;
            }
        }

        return true;
    }

    /// <inheritdoc/>
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventColonyEstablished e)
    {
        ColonizedStarSystem colonizedStarSystem = e.ColonizedStarSystem;
        Game.AssertNotNull(colonizedStarSystem);

        // The checks run in this order: state, target system, system type. The first miss returns
        // Running, so the node keeps waiting. None has no case and falls through to the next
        // check.
        switch (this.StateFilter)
        {
            case QuestExecutionTreeDecorator_ColonizedSystem.ColonyStateFilter.OnlyColony:
                if(colonizedStarSystem.State != StarSystemState.Colony)
                {
                    return QuestExecutionState.Running;
                }
                break;
            case QuestExecutionTreeDecorator_ColonizedSystem.ColonyStateFilter.OnlyGhost:
                if (colonizedStarSystem.State != StarSystemState.Ghost)
                {
                    return QuestExecutionState.Running;
                }
                break;
        }

        if (this.TargetSystem != null)
        {
            StarSystemNode targetSystem = null;
            // A failed read is only logged; the node comparison below still runs with the value
            // that came out.
            if (!this.TargetSystem.TryGetValue<StarSystemNode>(out targetSystem)) //checks for an invalid argument
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target system !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
            }
            if (colonizedStarSystem.Node != targetSystem) //checks for the system, continue waiting if the event is not the good one
            {
                return QuestExecutionState.Running;
            }
        }

        if (this.SystemType != null)
        {
            string targetSystemType = null;
            if (!this.SystemType.TryGetValue<string>(out targetSystemType)) //checks for an invalid argument
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
            }
            // The type is read from the system's Node, not from the ColonizedStarSystem.
            if (!colonizedStarSystem.Node.Type.Equals(targetSystemType)) //checks for the system type, continue waiting if the event is not the good one
            {
                return QuestExecutionState.Running;
            }
        }

        if (this.OutputSystem != null && this.OutputSystem.IsValid)
        {
            // OutputSystem gets the StarSystemNode, while OutputColonizedStarSystem below gets the
            // colonized system object.
            this.OutputSystem.OutputVariable.Object = colonizedStarSystem.Node;
        }

        if (this.OutputColonizedStarSystem != null && this.OutputColonizedStarSystem.IsValid)
        {
            this.OutputColonizedStarSystem.OutputVariable.Object = colonizedStarSystem;
        }

        // The Count check avoids indexing an empty list. With no colonized planets the variable is
        // left unchanged, yet the node still succeeds.
        if (this.OutputColonizedPlanet != null && this.OutputColonizedPlanet.IsValid && colonizedStarSystem.PlanetsColonized.Count > 0)
        {
            this.OutputColonizedPlanet.OutputVariable.Object = colonizedStarSystem.PlanetsColonized[0];
        }

        return QuestExecutionState.Success;
    }
    #endregion;

    /// <summary>
    /// OnlyGhost and OnlyColony take the implicit values 1 and 2, so reordering the members changes
    /// their numbers.
    /// </summary>
    public enum ColonyStateFilter : int
    {
        None = 0,
        OnlyGhost,
        OnlyColony
    }
}
