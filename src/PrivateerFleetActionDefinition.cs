/*
 * Defines a fleet action that runs over time, needs no context and cannot search for one. It is
 * built only for Fleet initiators and is allowed only while the fleet is in orbit.
 * BuildEntityActionContext always logs an error and returns null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;

[XmlRoot("PrivateerFleetAction")]
[XmlType("PrivateerFleetAction")]
public class PrivateerFleetActionDefinition : FleetActionDefinition
{
	#region Overrides

	public override bool ActionOverTime
	{
		get { return true; }
	}

	public override bool IsContextNeeded
	{
		get { return false; }
	}

	public override bool IsAbleToFindAvailableContexts
	{
		get { return false; }
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		// An initiator that is not a fleet yields a warning and null instead of an action.
		if (!(initiator is Fleet))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
			return null;
		}

		PrivateerFleetAction entityAction = new PrivateerFleetAction(entityActionID, this, initiator as Fleet);

		return entityAction;
	}

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		Game.LogError("{0} cannot build a context as it does not use one.", this.GetType());
		return null;
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos, flag))
			return false;

		Fleet fleet = initiator as Fleet;
		Game.AssertNotNull(fleet);

		// A fleet that is not in orbit is rejected with FleetNotInOrbit.
		if (!fleet.Position.IsInOrbit)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return false;
		}

		return true;
	}

	#endregion
}
