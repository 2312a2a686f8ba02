/*
 * Defines a fleet action that reclaims a wrecked mothership at the node where the fleet is in
 * orbit, over a duration scaled by game speed. GetAvailableContext validates the fleet, then wraps
 * each wreck at the node in a context and tests it with CanBeExecuted, returning the first that
 * passes. CheckContext rejects wrecks already in progress and then calls CheckContextualCosts.
 * That method collects the action's own costs together with the retrofit costs of bringing the
 * wreck to the empire's latest mothership design, and fails if any entry cannot be paid from the
 * fleet's stock location.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

[XmlRoot("ReclaimMothershipFleetAction")]
[XmlType("ReclaimMothershipFleetAction")]
public class ReclaimMothershipFleetActionDefinition : FleetActionDefinition
{
	#region Constants

	public static readonly StaticString ActionDefinitionReference = (StaticString)"ReclaimMothershipFleetAction";

	#endregion

	#region Constructors and Deconstructors

	public ReclaimMothershipFleetActionDefinition()
		: base()
	{
	}

	#endregion

	#region Serialized fields

	[XmlAttribute]
	public int Duration { get; private set; }

	#endregion

	#region Properties

	/// <summary>
	/// Multiplies the XML duration by the empire's game-speed multiplier and rounds up. For
	/// example, Duration 5 with a multiplier of 1.5 gives 7.5, returned as 8.
	/// </summary>
	public int GetDuration(Empire empire)
	{
		return (int)Math.Ceiling((double)(this.Duration * ((SimulationObjectWrapper)empire).GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier)));
	}

	#endregion

	#region Overrides

	public override bool IsContextNeeded
	{
		get { return true; }
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get { return false; }
	}

	public override bool ActionOverTime
	{
		get { return true; }
	}

	public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
	{
		// Initiator checks run first, so a fleet that is not in orbit fails here before the node
		// is looked up.
		if (!this.CheckInitiator(initiator, failureInfos))
		{
			return null;
		}

		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		Game.Assert(fleet.Position.IsInOrbit, "Fleet shouldn't be moving");

		// The node is taken from the galaxy by the fleet's node index, which is meaningful because
		// the fleet is asserted to be in orbit.
		GameNode gameNode = Gui.Game.Galaxy.GameNodes[(int)fleet.Position.NodePosition.NodeIndex];
		Game.AssertNotNull(gameNode);
		if (!gameNode.HasWreckedMotherships)
		{
			FailureInfo.Add(FailureFlags.NoWreckedMothership, failureInfos);
			return null;
		}

		foreach (WreckedMothership wreck in gameNode.WreckedMotherships)
		{
			// Each wreck is wrapped in its own context and fully checked. Failures from earlier
			// wrecks accumulate in failureInfos until a passing wreck clears them.
			EntityActionContext context = this.BuildEntityActionContext(fleet, new object[]
			{
				wreck
			});
			if (context != null && this.CanBeExecuted(fleet, context, failureInfos, null))
			{
				FailureInfo.Clear(failureInfos);
				return context;
			}
		}
		// If no wreck passes, null is returned and the failures from every attempt stay in
		// failureInfos.
		return null;
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		if (parameters.Length > 0)
		{
			if (parameters[0] is WreckedMothership)
				return new EntityActionContext_WreckedMothership(parameters[0] as WreckedMothership);

			// A ulong is looked up as a GUID in the entity repository.
			if (parameters[0] is ulong)
			{
				GameEntityGUID gameEntityGUID = (GameEntityGUID)(ulong)parameters[0];
				IGameEntity gameEntity;
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
					return new EntityActionContext_WreckedMothership(gameEntity as WreckedMothership);
			}
		}

		Game.LogWarning("The given parameters did not allow the function to build the requested context.");

		return null;
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		// Both the context type and the initiator type are checked before the action is created.
		// Either mismatch logs a warning and returns null.
		if (!(context is EntityActionContext_WreckedMothership))
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_StarSystemNode");
			return null;
		}

		if (!(initiator is Fleet))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
			return null;
		}

		EntityAction entityAction = new ReclaimMothershipFleetAction(entityActionID, this, (Fleet)initiator, (EntityActionContext_WreckedMothership)context);
		return entityAction;
	}

	#endregion

	#region Checks

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos, flag))
		{
			return false;
		}

		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);

		if (!fleet.Position.IsInOrbit)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return false;
		}

		return true;
	}

	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
			return false;

		EntityActionContext_WreckedMothership contextMothershipWreck = context as EntityActionContext_WreckedMothership;
		Game.AssertNotNull(contextMothershipWreck);

		Fleet actionInitiator = initiator as Fleet;
		Game.AssertNotNull(actionInitiator);

		// A wreck already marked in progress cannot be targeted again and fails with
		// MothershipAlreadyBeingReclaimed.
		if (contextMothershipWreck.WreckedMothership.IsInProgress)
		{
			FailureInfo.Add(FailureFlags.MothershipAlreadyBeingReclaimed, failureInfos);
			return false;
		}

		if (!this.CheckContextualCosts(initiator, contextMothershipWreck, failureInfos))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Costs are checked only when the initiator is an ICostResolutionContext. Otherwise the check
	/// passes.
	/// </summary>
	protected bool CheckContextualCosts(IEntityActionInitiator initiator, EntityActionContext_WreckedMothership context, List<FailureInfo> failureInfos = null)
	{
		Fleet actionInitiator = initiator as Fleet;
		Game.AssertNotNull(actionInitiator);

		ICostResolutionContext costResolutionContext = initiator as ICostResolutionContext;
		if (costResolutionContext != null)
		{
			Empire costResolutionEmpire = initiator.GetEmpire();
			DepartmentOfTheTreasury costResolutionTreasury = costResolutionEmpire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(costResolutionTreasury);

			// Action costs and retrofit costs go into one list, so both are tested against stock
			// in the same pass.
			List<CheckedCost> checkedCosts = new List<CheckedCost>();

			for (int i = 0; i < this.Costs.Length; i++)
			{
				float cost = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, this, this.Costs[i]);
				CheckedCost.Add(costResolutionContext.StockLocationSimulationObject, this.Costs[i].ResourceName, cost, checkedCosts);
			}

			// Retrofit costs compare the wreck's mothership with the empire's latest mothership
			// design. A null cost list adds nothing.
			ShipDesign shipDesign = Mothership.GetLatestMothershipShipDesign(costResolutionEmpire);
			Game.AssertNotNull(shipDesign);
			List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(costResolutionEmpire, context.WreckedMothership.Mothership, shipDesign);
			if (retrofitCosts != null)
			{
				for (int i = 0; i < retrofitCosts.Count; i++)
				{
					CheckedCost.Add(costResolutionContext.StockLocationSimulationObject, retrofitCosts[i].ResourceName, retrofitCosts[i].Value, checkedCosts);
				}
			}

			for (int i = 0; i < checkedCosts.Count; i++)
			{
				CheckedCost checkedCost = checkedCosts[i];
				// The cost is negated so the transfer test asks whether that amount can be
				// withdrawn. The first unaffordable entry fails with CannotAffordRetrofit, and the
				// failure reports the whole cost list.
				float costValue = -checkedCost.Value;
				if (!costResolutionTreasury.IsTransferOfResourcePossible(checkedCost.Location, checkedCost.ResourceName, ref costValue))
				{
					FailureInfo.Add(FailureFlags.CannotAffordRetrofit, CheckedCost.ToICostArray(checkedCosts), costResolutionContext, failureInfos);
					return false;
				}
			}
		}

		return true;
	}

	#endregion
}
