/*
 * Defines the empire-level guard action launched on a game node through a fleet action, with
 * protect and blockade descriptors configured from XML. BuildEntityActionContext resolves three
 * inputs into an EntityActionContext_InitiatedAction that carries the fleet's privateering flag.
 * These inputs are the node (an object or a GUID), the initiating fleet action definition (an
 * object or a name), and the acting fleet (given, or the first docked fleet of the initiator's
 * empire). CheckContext refuses any node that is already guarded. CanBlockadeNode reports whether
 * a node holds a non-lost colonized system of another empire.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;


[XmlRoot("GuardEmpireLocalAction"), XmlType("GuardEmpireLocalAction")]
public class GuardEmpireLocalActionDefinition : EmpireLocalActionDefinition
{
    public static readonly StaticString GuardedGameNodeTag = "GuardedGameNode";

    public GuardEmpireLocalActionDefinition()
    {
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "ProtectSimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableProtectSimulationDescriptorReferences { get; protected set; }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "BlockadeSimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableBlockadeSimulationDescriptorReferences { get; protected set; }

    /// <summary>
    /// Resolved lazily: the backing field is passed by ref for the helper to fill, and once it is
    /// non-null it is returned directly.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] ProtectDescriptors
    {
        get
        {
            return this.privateProtectDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableProtectSimulationDescriptorReferences, ref this.privateProtectDescriptors);
        }
    }
    private SimulationDescriptor[] privateProtectDescriptors;

    /// <summary>
    /// Works the same way as ProtectDescriptors, using the blockade references and their own
    /// backing field.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] BlockadeDescriptors
    {
        get
        {
            return this.privateBlockadeDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableBlockadeSimulationDescriptorReferences, ref this.privateBlockadeDescriptors);
        }
    }
    private SimulationDescriptor[] privateBlockadeDescriptors;

    public static bool CanBlockadeNode(Fleet fleet)
    {
        // Judges by the fleet's displayed empire, not its Empire.
        return CanBlockadeNode(fleet.DisplayedEmpire, fleet.NodePosition);
    }

    /// <summary>
    /// Returns true as soon as one colonized system at the position is not lost and belongs to an
    /// empire other than the initiator; a position with none gives false.
    /// </summary>
    public static bool CanBlockadeNode(Empire initiator, NodePosition nodePosition)
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(nodePosition))
        {
            if (colonizedStarSystem.State != StarSystemState.Lost && colonizedStarSystem.Empire != initiator)
            {
                return true;
            }
        }
        return false;
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(context is EntityActionContext_InitiatedAction))
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_InitiatedAction");
            return null;
        }

        if (!(initiator is Empire))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
            return null;
        }

        EntityAction action = new GuardEmpireLocalAction(entityActionID, this, initiator as Empire, context as EntityActionContext_InitiatedAction);

        return action;
    }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        // Expects the node first and the action definition second, with an optional third
        // parameter for the fleet; fewer than two parameters logs a warning and returns null.
        if (parameters.Length >= 2)
        {
            GameNode gameNode = null;

            if (parameters[0] is GameNode)
            {
                gameNode = parameters[0] as GameNode;
            }

            // A ulong is looked up as a GameNode GUID, and a lookup miss logs an error and returns
            // null.
            if (parameters[0] is ulong)
            {
                GameEntityGUID gameEntityGUID = (GameEntityGUID)((ulong)parameters[0]);
                if (!Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>().TryGetValue<GameNode>(gameEntityGUID, out gameNode))
                {
                    Game.LogError("Could not retrieve entity #{0}", gameEntityGUID);
                    return null;
                }
            }

            InitiateEmpireActionFleetActionDefinition fleetActionDefinition = null;
            if (parameters[1] is InitiateEmpireActionFleetActionDefinition)
            {
                fleetActionDefinition = (InitiateEmpireActionFleetActionDefinition)parameters[1];
            }
            // A string is resolved by name through the definition registry; if it names a
            // definition of another kind, the as-cast yields null.
            if (parameters[1] is string)
            {
                fleetActionDefinition = (EntityActionDefinition.GetEntityActionDefinition((StaticString)(parameters[1] as string)) as InitiateEmpireActionFleetActionDefinition);
            }
            Game.AssertNotNull(fleetActionDefinition);

            Fleet initiatorFleet = null;
            if (parameters.Length >= 3 && parameters[2] is Fleet)
            {
                initiatorFleet = (Fleet)parameters[2];
            }
            else
            {
                // Without an explicit fleet, the first docked fleet whose empire index matches the
                // initiator's is taken, in DockedEntities order.
                for (int i = 0; i < gameNode.DockedEntities.Count; i++)
                {
                    Fleet fleet = gameNode.DockedEntities[i];
                    if (fleet.EmpireIndex == initiator.EmpireIndex)
                    {
                        initiatorFleet = fleet;
                        break;
                    }
                }
            }
            Game.AssertNotNull(initiatorFleet);

            // Only the fleet's privateering flag is kept in the context, not the fleet itself.
            return new EntityActionContext_InitiatedAction(gameNode, fleetActionDefinition, initiatorFleet.IsPrivateering);
        }

        Game.LogWarning("The given parameters did not allow the function to build the requested context.");

        return null;
    }

    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, System.Collections.Generic.List<FailureInfo> failureInfos)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }

        EntityActionContext_GameNode entityActionContext_GameNode = context as EntityActionContext_GameNode;
        if (entityActionContext_GameNode == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_StarSystemNode (type = {0})", new object[]
            {
                context.GetType()
            });
        }

        // Any existing guard blocks a new guard, including one from the initiator's own empire; -1
        // means the node is unguarded.
        if (entityActionContext_GameNode.GameNode.GuardingEmpireIndex != -1)
        {
            FailureInfo.Add(FailureFlags.NodeIsBeingGuarded, failureInfos);
            return false;
        }

        return true;
    }
}
