using System.Xml.Serialization;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Localization;

[XmlRoot("OutpostActionMigrationDefinition")]
[XmlType("OutpostActionMigrationDefinition")]
public class OutpostActionMigrationDefinition : OutpostActionDefinition
{
	#region Properties
	/// <summary>
	/// Returns true if the action is continuous, like a progressive siege order.
	/// </summary>
	public override bool ActionOverTime
	{
		get
		{
			// This action completes at once rather than running over time.
			return false;
		}
	}

	#endregion
	#region Entity Action
	// Never build it.
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		// No entity action is ever built from this definition.
		return null;
	}
	#endregion

	#region Validation
	/// <summary>
	/// This action can never be executed.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		// Rejects every initiator with the Discard flag, so the action is dropped instead of shown
		// as unavailable.
		FailureInfo.Add((StaticString)"Discard", failureInfos);
		return false;
	}
	#endregion
}
