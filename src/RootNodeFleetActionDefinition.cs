/*
 * Defines a fleet action that roots the node where the fleet sits, over time and without a
 * context. CanBeExecuted layers checks on top of the base result, in this order: the node must not
 * already be fully rooted by the fleet's empire, rooted by another empire, or rooting; every
 * foreign colonized system on the node that is not lost or ghost must belong to an empire whose
 * diplomacy permits rooting and whose rooting lock has run out; and the node must connect to the
 * empire's root network. Each failure adds a flag and returns false.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

[XmlRoot("RootNodeFleetAction")]
[XmlType("RootNodeFleetAction")]
public class RootNodeFleetActionDefinition : FleetActionDefinition
{
	#region Creator

	public RootNodeFleetActionDefinition()
		: base()
	{
	}

	#endregion

	#region Overrides

	public override bool IsContextNeeded
	{
		get { return false; }
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get { return false; }
	}

	public override bool ActionOverTime
	{
		get { return true; }
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		Fleet fleet = (initiator as Fleet);
		if (fleet == null)
		{
			Game.LogError("The initiator is not of type Fleet.");
			return null;
		}
		RootNodeFleetAction entityAction = new RootNodeFleetAction(entityActionID, this, fleet);
		return entityAction;
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		Game.LogError("{0} cannot build a context as it does not use one.", this.GetType());
		return null;
	}

	public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CanBeExecuted(initiator, context, failureInfos, flag))
			return false;

		Fleet fleet = (initiator as Fleet);
		if (fleet == null)
			return false;

		GameNode gameNode = fleet.GetGameNode();
		if (gameNode == null)
			return false;

		// A node rooted by another empire fails. A node rooted by this empire fails only once the
		// rooting value reaches 1, so a partial root of its own passes, e.g. 0.6 passes and 1.0
		// fails.
		if (gameNode.IsRooted)
		{
			if (gameNode.Roots.Owner == fleet.Empire)
			{
				if (gameNode.Roots.RootingValue >= 1f)
				{
					FailureInfo.Add(FailureFlags.AlreadyRooted, failureInfos);
					return false;
				}
			}
			else
			{
				FailureInfo.Add(FailureFlags.CannotRootEnemy, failureInfos);
				return false;
			}
		}

		// A node with rooting already under way fails regardless of who owns the existing roots.
		if (gameNode.IsBeingRooted)
		{
			FailureInfo.Add(FailureFlags.IsRooting, failureInfos);
			return false;
		}

		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(colonizedStarSystemRepositoryService);

		DepartmentOfForeignAffairs departmentOfForeignAffairs = fleet.Empire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);

		var colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(fleet.NodePosition);
		foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
		{
			// The fleet's own systems and lost or ghost systems never block rooting.
			if (colonizedStarSystem.Empire == fleet.Empire || colonizedStarSystem.State == StarSystemState.Lost || colonizedStarSystem.State == StarSystemState.Ghost)
			{
				continue;
			}
			DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(colonizedStarSystem.Empire);
			// A missing relation does not block. Only an existing relation that lacks the
			// CanRootStarSystems ability does.
			if (diplomaticRelation != null && !diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.CanRootStarSystems))
			{
				FailureInfo.Add(FailureFlags.CannotRootEnemy, failureInfos);
				return false;
			}
			SimulationObjectWrapper diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(colonizedStarSystem.Empire.Index);
			if (diplomaticEmpireSimulationObject != null)
			{
				// Any positive TurnsBeforeRootingIsAllowed blocks and is reported with the
				// failure, e.g. a value of 3 fails with 3 attached.
				float pulseLock = diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeRootingIsAllowed);
				if (pulseLock > 0f)
				{
					FailureInfo.Add(FailureFlags.CannotRootEmpireBecauseContextualDiplomacy, pulseLock, failureInfos);
					return false;
				}
			}
		}

		DepartmentOfTheInterior departmentOfTheInterior = fleet.Empire.GetAgency<DepartmentOfTheInterior>();
		// Checked last, after all node and diplomacy tests have passed.
		if (!departmentOfTheInterior.IsNodeConnectedToRootNetwork(fleet.GetGameNode()))
		{
			FailureInfo.Add(FailureFlags.NotConnectedToRootNetwork, failureInfos);
			return false;
		}

		return true;
	}

	#endregion
}
