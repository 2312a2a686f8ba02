/*
 * Defines a fleet action that runs over time, needs no context and cannot search for one. It is
 * built only for Fleet initiators. Its initiator check adds one rule to the base check: the fleet
 * must be in an orbit.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlType("SleepFleetAction")]
[XmlRoot("SleepFleetAction")]
public class SleepFleetActionDefinition : FleetActionDefinition
{
	public override bool ActionOverTime
	{
		get
		{
			return true;
		}
	}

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

	/// <summary>
	/// Logs an error and returns null when the initiator is not a Fleet. Otherwise it creates a
	/// SleepFleetAction bound to this definition.
	/// </summary>
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		Fleet fleet = initiator as Fleet;
		if (fleet == null)
		{
			Game.LogError("The initiator is not of type Fleet.", new object[0]);
			return null;
		}
		return new SleepFleetAction(entityActionID, this, fleet);
	}

	/// <summary>
	/// Always logs and returns null, because IsContextNeeded is false and there is no context to
	/// build.
	/// </summary>
	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		Game.LogError("{0} cannot build a context as it does not use one.", new object[]
			{
				base.GetType()
			});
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
		// Runs only after the base check has passed. A fleet whose position has no orbit fails
		// with FleetNotInOrbit.
		if (fleet.Position.GetOrbit() == null)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return false;
		}
		return true;
	}
}
