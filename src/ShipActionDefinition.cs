/*
 * Base for actions whose initiator must be a Ship. Any other initiator fails before the base
 * checks run and without adding a failure flag.
 */
using System.Collections.Generic;
using Cyrotor;

public abstract class ShipActionDefinition : EntityActionDefinition
{
	#region Checks

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		// Should only be for ships.
		if (!(initiator is Ship))
		{
			return false;
		}

		if (!base.CheckInitiator(initiator, failureInfos, flag))
		{
			return false;
		}
		return true;
	}

	#endregion
}
