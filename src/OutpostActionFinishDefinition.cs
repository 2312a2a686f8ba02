/*
 * Outpost action variant that resolves at once instead of over time. It builds an
 * OutpostActionFinish for a colonized star system initiator and inherits the outpost state checks
 * and cost variables.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Localization;

[XmlRoot("OutpostActionFinishDefinition")]
[XmlType("OutpostActionFinishDefinition")]
public class OutpostActionFinishDefinition : OutpostActionDefinition
{
	#region Properties
	/// <summary>
	/// Returns true if the action is continuous, like a progressive siege order.
	/// </summary>
	public override bool ActionOverTime
	{
		get
		{
			// False here overrides the over-time default of OutpostActionDefinition.
			return false;
		}
	}

	#endregion
	#region Entity Action
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if (!(initiator is ColonizedStarSystem))
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a StarSystem", new object[] { });
			return null;
		}
		return new OutpostActionFinish(entityActionID, this, (ColonizedStarSystem)initiator, null);
	}
	#endregion
}
