/*
 * Definition of the action that launches a detection probe from a fleet at its current star
 * system. The context is the system node itself. The initiator must be a fleet in orbit that meets
 * the movement cost formula, and the node must not already hold a probe for that empire.
 * GetAvailableContext builds the only possible context and validates it through CheckContext,
 * which runs the base checks before the probe check.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor;

[XmlRoot("LaunchDetectionProbeFleetAction")]
[XmlType("LaunchDetectionProbeFleetAction")]
public class LaunchDetectionProbeFleetActionDefinition : FleetActionWithFeedbackDefinition
{
    public override bool IsContextNeeded
    {
        get { return true; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return true; }
    }

    public override bool ConsiderForIdleFleets
    {
        get
        {
            return true;
        }
    }

    [XmlElement("MovementCostFormula")]
    public FleetActionMovementCost MovementCost { get; private set; }

    public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == (Fleet)null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[]
            {
                initiator.GetType()
            });
        }
        StarSystemNode starSystemNode = fleet.GetGameNode() as StarSystemNode;
        // The fleet must be in a star system with planets its empire can see. Otherwise the action
        // reports NodeIsNotStarSystem.
        if (starSystemNode == (StarSystemNode)null || starSystemNode.Planets.Count == 0 || !starSystemNode.PlanetsVisibility[fleet.Empire.Index])
        {
            FailureInfo.Add(FailureFlags.NodeIsNotStarSystem, failureInfos);
            return null;
        }
        EntityActionContext entityActionContext = new EntityActionContext_GameNode(starSystemNode);
        if (this.CheckContext(fleet, entityActionContext, failureInfos))
        {
            // On success any failures collected during the checks are cleared, so a returned
            // context never comes with stale failure entries.
            FailureInfo.Clear(failureInfos);
            return entityActionContext;
        }
        return null;
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        EntityActionContext_GameNode entityActionContext_GameNode = context as EntityActionContext_GameNode;
        if (entityActionContext_GameNode == null)
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_GameNode", new object[0]);
            return null;
        }
        if (!(initiator is Fleet))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet", new object[0]);
            return null;
        }
        EntityAction entityAction = new LaunchDetectionProbeFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_GameNode);
        return entityAction;
    }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        // Accepts a GameNode or a ulong GUID that resolves to a GameNode in the entity repository.
        // An empty array, another type or a failed lookup logs a warning and returns null.
        if (parameters.Length > 0)
        {
            if (parameters[0] is GameNode)
            {
                return new EntityActionContext_GameNode((GameNode)parameters[0]);
            }
            if (parameters[0] is ulong)
            {
                GameEntityGUID gameEntityGUID = (GameEntityGUID)((ulong)parameters[0]);
                GameNode gameNode;
                IGameEntityRepositoryService service = global::Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
                if (service.TryGetValue<GameNode>(gameEntityGUID, out gameNode))
                {
                    return new EntityActionContext_GameNode(gameNode);
                }
            }
        }
        Game.LogWarning("The given parameters did not allow the function to build the requested context.", new object[0]);
        return null;
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos, flag))
        {
            return false;
        }
        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);
        // Orbit is checked before the movement cost formula, so a fleet out of orbit reports
        // FleetNotInOrbit only.
        if (!fleet.Position.IsInOrbit)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return false;
        }
        return this.MovementCost.CheckInitiator(fleet, this, failureInfos);
    }

    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }
        EntityActionContext_GameNode entityActionContext_GameNode = context as EntityActionContext_GameNode;
        if (entityActionContext_GameNode == null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_GameNode (type = {0})", new object[]
            {
                context.GetType()
            });
        }
        return this.CheckGameNode(initiator.GetEmpire(), entityActionContext_GameNode.GameNode, failureInfos);
    }

    private bool CheckGameNode(Empire empire, GameNode gameNode, List<FailureInfo> failureInfos)
    {
        // An entry that is present but null counts as no probe. Only a non-null probe for this
        // empire's index blocks the launch.
        if (gameNode.DetectionProbes.ContainsKey(empire.EmpireIndex) && gameNode.DetectionProbes[empire.EmpireIndex] != null)
        {
            FailureInfo.Add(FailureFlags.NodeAlreadyHasADetectionProbe, failureInfos);
            return false;
        }
        return true;
    }
}
