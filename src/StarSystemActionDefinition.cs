/*
 * Base initiator check for star-system actions: the initiator must be a ColonizedStarSystem, must
 * pass the base entity check, and must have an unlocked node. The type test runs before the base
 * check. Like the lock test, it fails without adding any failure info.
 */
using Cyrotor;
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlType("StarSystemAction")]
[XmlRoot("StarSystemAction")]
public abstract class StarSystemActionDefinition : EntityActionDefinition
{
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		ColonizedStarSystem colonizedStarSystem = initiator as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			return false;
		}
		if (!base.CheckInitiator(initiator, failureInfos, flag))
		{
			return false;
		}
		if (colonizedStarSystem.Node.IsLocked)
		{
			return false;
		}
		return true;
	}
}
