/*
 * Defines a fleet movement action that never searches for contexts of its own. A movement context
 * is built by BuildEntityActionContext from seven positional parameters, and BuildEntityAction
 * pairs it with a Fleet initiator to make a MoveToFleetAction. Before execution, CheckInitiator
 * blocks a fleet whose game node has an encounter in preparation. CheckContext blocks a move that
 * costs more than the fleet's current movement points.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Localization;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Represents an action to move the fleet to an object.
/// </summary>
[XmlRoot("MoveToFleetAction")]
[XmlType("MoveToFleetAction")]
public class MoveToFleetActionDefinition : FleetActionDefinition
{
	#region Definition XML consts
	/// <summary>
	/// Holds the same name as the XmlRoot of this definition.
	/// </summary>
	public static readonly StaticString ActionDefinitionReference = "MoveToFleetAction";
	#endregion

	#region Properties
	/// <summary>
	/// This action doesn't find available contexts. Instead, it expects an already build context from the GUI.
	/// </summary>
	public override bool IsAbleToFindAvailableContexts
	{
		get { return false; }
	}

	/// <summary>
	/// This action needs a build context.
	/// </summary>
	public override bool IsContextNeeded
	{
		get { return true; }
	}

	/// <summary>
	/// Returns true if the action is continuous 
	/// </summary>
	public override bool ActionOverTime
	{
		get { return true; }
	}

	protected override bool AllowAutomatedFleets
	{
		get { return true; }
	}

	#endregion

	#region Entity Action

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is Fleet))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Probe", new object[] { });
			return null;
		}

		if (!(context is EntityActionContext_Movement))
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Movement", new object[] { });
			return null;
		}

		MoveToFleetAction moveToFleetAction = new MoveToFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_Movement);
		return moveToFleetAction;
	}
	#endregion

	#region ActionContext
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// The first seven parameters must have exactly these runtime types, in this order. A boxed
		// int passed where a float is expected fails the check, and the method then logs and
		// returns null. Parameters after the seventh are ignored.
		if (parameters.Length >= 7
			&& parameters[0] is NodePosition
			&& parameters[1] is NodePosition
			&& parameters[2] is float
			&& parameters[3] is float
			&& parameters[4] is double
			&& parameters[5] is float
			&& parameters[6] is double)
		{
			return new EntityActionContext_Movement((NodePosition)parameters[0], (NodePosition)parameters[1], (float)parameters[2], (float)parameters[3], (double)parameters[4], (float)parameters[5], (double)parameters[6]);
		}

		Game.LogWarning("The parameters did not allow to build a context for {0}.", new object[] { this.GetType() });
		return null;
	}

	#endregion
	#region Initiator Validation

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos, flag))
			return false;

		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);
		GameNode gameNode = fleet.GetGameNode();
		// Any encounter index other than -1 on the fleet's node adds EncounterInPreparation and
		// fails the check. A fleet with no game node passes.
		if (gameNode != null && gameNode.EmpirePlanningEncounterIndex != -1)
		{
			FailureInfo.Add(FailureFlags.EncounterInPreparation, failureInfos);
			return false;
		}
		return true;
	}

	#endregion
	#region Context Validation

	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
			return false;

		EntityActionContext_Movement contextMovement = context as EntityActionContext_Movement;
		// This failure is only logged and adds no FailureInfo.
		if (contextMovement == null)
		{
			Game.LogWarning("The context is not a EntityActionContext_Movement");
			return false;
		}

		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);

		// Example: 2 current movement points against a cost of 3 fails, while equal values pass.
		// This failure adds no FailureInfo either.
		if (fleet.CurrentMovementPoints < contextMovement.MovementCost)
			return false;


		return true;
	}

	#endregion
}
