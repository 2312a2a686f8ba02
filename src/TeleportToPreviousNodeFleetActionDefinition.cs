/*
 * Defines an instant fleet action that returns a fleet to its previous node. It needs no context
 * and cannot search for one. Beyond the base checks, CanBeExecuted requires a previous node that
 * is valid and differs from the current one.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlType("TeleportToPreviousNodeFleetAction")]
[XmlRoot("TeleportToPreviousNodeFleetAction")]
public class TeleportToPreviousNodeFleetActionDefinition : FleetActionDefinition
{
	public override bool IsContextNeeded
	{
		get
		{
			return false;
		}
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get
		{
			return false;
		}
	}

	public override bool ActionOverTime
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// An initiator that is not a Fleet yields a warning and null.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is Fleet))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet", new object[0]);
			return null;
		}
		return new TeleportToPreviousNodeFleetAction(entityActionID, this, initiator as Fleet);
	}

	/// <summary>
	/// Always logs and returns null, since this action uses no context.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		Game.LogError("{0} cannot build a context as it does not use one.", new object[]
			{
				base.GetType()
			});
		return null;
	}

	/// <summary>
	/// Initiators that are not fleets skip the node tests and pass once the base check passes.
	/// </summary>
	public override bool CanBeExecuted(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CanBeExecuted(initiator, context, failureInfos, flag))
		{
			return false;
		}
		Fleet fleet = initiator as Fleet;
		if (fleet != null)
		{
			NodePosition previousNodePosition = fleet.GetPreviousNodePosition();
			// A previous node equal to the current one means there is nowhere to go back to, so
			// the check fails with NoPreviousPosition.
			if (previousNodePosition == fleet.NodePosition)
			{
				FailureInfo.Add(FailureFlags.NoPreviousPosition, failureInfos);
				return false;
			}
			// An invalid previous position fails with the DifferentPreviousPositions flag.
			if (previousNodePosition == NodePosition.Invalid)
			{
				FailureInfo.Add(FailureFlags.DifferentPreviousPositions, failureInfos);
				return false;
			}
		}
		return true;
	}
}
