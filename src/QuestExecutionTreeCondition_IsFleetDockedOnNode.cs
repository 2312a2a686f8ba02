/*
 * Succeeds as soon as any listed node has a docked fleet that passes the optional filters.
 * Automated fleets are always skipped, and the other filters narrow matches to one empire and to
 * one fleet GUID when those inputs are given. Initialize binds the optional fleet GUID and empire
 * and the required node list before Execute walks the nodes' docked entities.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Check an empire if a fleet is docked to a node.
/// </summary>    
[Cyrotor.Serialization.SerializationVersion(1)]
public class QuestExecutionTreeCondition_IsFleetDockedOnNode : QuestExecutionTreeCondition    
{
    public QuestExecutionTreeCondition_IsFleetDockedOnNode() : base()
    { } 

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    /// <summary>
    /// The node list is stored under the key "Node", even though the property is Systems and its
    /// XmlElement name is "Input_Systems". The Empire element exists only from version 1 onward.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.FleetGUID = serializer.SerializeElement<QuestInputArgument>("FleetGUID", this.FleetGUID);
        this.Systems = serializer.SerializeElement<QuestInputArgument>("Node", this.Systems);

        uint version = versionProvider.GetVersionNumber();
        if (version >= 1)
        {
            Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        }
    }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_FleetGUID"), DefaultValue(null)]
    public QuestInputArgument FleetGUID { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_Empire"),DefaultValue(null)]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_Systems")]
    public QuestInputArgument Systems { get; set; }

    /// <summary>
    /// FleetGUID and Empire are bound only when present. Systems has no null check, so a definition
    /// must always supply it.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if(FleetGUID != null)
        {
            FleetGUID = new QuestInputArgument(FleetGUID.VarName, context.RetrieveQuestVariableByName(FleetGUID.VarName));
            if (!FleetGUID.IsValid)
            {
                return false;
            }
        }
        if (Empire != null)
        {
            Empire = new QuestInputArgument(Empire.VarName, context.RetrieveQuestVariableByName(Empire.VarName));
            if (!Empire.IsValid)
            {
                return false;
            }
        }
        Systems = new QuestInputArgument(Systems.VarName, context.RetrieveQuestVariableByName(Systems.VarName));
        return Systems.IsValid;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        IEnumerable<GameNode> nodes = null;
        
        if(!Systems.TryGetEnumerableValue(out nodes))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Node !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }

        // A fleet GUID of 0 means no fleet filter: any fleet that passes the other checks can
        // satisfy the condition.
        ulong fleetGUID = 0;
        if(FleetGUID != null && !FleetGUID.TryGetValue(out fleetGUID))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid FleetGUID !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
        }
        Empire empire = null;
        if(Empire != null && !Empire.TryGetValue(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
        }
        // The search ends at the first matching fleet, so node order affects which fleet is found
        // but not the result. Nodes with nothing docked are passed over.
        foreach (var node in nodes)
        {
            for(int i=0; i< node.DockedEntities.Count; i++)
            {
                Fleet fleet = node.DockedEntities[i];
                // Skip planet defense fleets
                if (fleet.SimulationObject.Tags.Contains(Fleet.AutomatedFleetDescriptorName))
                    continue;
                // skip foreign empires if specified
                if (empire != null && fleet.Empire != empire)
                    continue;
                // skip different fleets if specified
                if (fleetGUID != 0 && fleet.GUID != (GameEntityGUID)fleetGUID)
                {
                    continue;
                }
                // A fleet reaching this point has passed every active filter. For example, with an
                // empire set and no GUID, the first non-automated fleet of that empire found on
                // any listed node gives Success.
                return QuestExecutionState.Success;
            }
        }

        return QuestExecutionState.Failure;
    }
}
