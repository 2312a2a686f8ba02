#region Usings
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
#endregion

/// <summary>
/// Asking a minor faction for a quest. It is refused while a minor-faction quest with that faction
/// is already in progress. Costs come from EmpireDiplomaticActionDynamicCostDefinition.
/// </summary>
[XmlRoot("AskForMinorQuestEmpireActionDefinition")]
[XmlType("AskForMinorQuestEmpireActionDefinition")]
public class AskForMinorQuestEmpireActionDefinition : EmpireDiplomaticActionDynamicCostDefinition
{
	#region Constructors
	public AskForMinorQuestEmpireActionDefinition()
		: base()
	{ }
	#endregion

	#region Overrides
	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		if ((initiator is Empire) == false)
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
			return null;
		}

		if ((context is EntityActionContext_EmpireWithRelation) == false)
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Empire");
			return null;
		}

		AskForMinorQuestEmpireAction entityAction = new AskForMinorQuestEmpireAction(entityActionID, this, initiator as Empire, context as EntityActionContext_EmpireWithRelation);

		return entityAction;
	}
	#endregion

	#region Methods
	/// <summary>
	/// Returns the first in-progress quest of the minor-faction category whose context GUID is this
	/// minor empire. Returns null when there is none or when the empire has no
	/// DepartmentOfInternalAffairs.
	/// </summary>
	public Quest GetQuestInProgress(Empire empire, MinorEmpire minorEmpire)
	{
		DepartmentOfInternalAffairs doia = empire.GetAgency<DepartmentOfInternalAffairs>();
		if (doia != null)
		{
			System.Collections.ObjectModel.ReadOnlyCollection<Quest> questInProgress = doia.QuestJournal.Read(QuestState.InProgress);
			for (int i = 0; i < questInProgress.Count; i++)
			{
				Quest quest = questInProgress[i];
				GameEntityGUID guid = quest.ContextGUID;
				if (quest.QuestDefinition.Category == QuestDefinition.CategoryMinorFaction && guid == minorEmpire.GUID)
				{
					return quest;
				}
			}
		}
		return null;
	}
	#endregion

	#region Check Prerequisites
	/// <summary>
	/// Checks that an action can be performed based on the given context and returns the warning/error messages that will be displayed to the player.
	/// </summary>
	/// <param name="initiator">Object that will perform the action (ex: Fleet).</param>
	/// <param name="context">Object containing the context of the command (ex: Fleet to merge, Planet to settle, ...)</param>
	/// <param name="failureInfos">Returns the list of FailureInfo that will be displayed in the help bubble popup</param>
	/// <returns>True if the action can be performed or not.</returns>
	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		#region Enable of action
		// A null context skips these checks and goes straight to the base check.
		if (context != null)
		{
			EntityActionContext_EmpireWithRelation contextEmpire;
			contextEmpire = context as EntityActionContext_EmpireWithRelation;
			if (contextEmpire == null)
			{
				// These refusals add no failure info; only the quest-in-progress case below
				// reports a flag.
				return false;
			}

			MinorEmpire minorEmpire = contextEmpire.MinorEmpire;
			if (minorEmpire == null)
			{
				return false;
			}
			if (minorEmpire.IsBeingIntegrated)
			{
				return false;
			}
			switch (minorEmpire.OwnershipType)
			{
				case MinorEmpireOwnershipType.Slavery:
				case MinorEmpireOwnershipType.Integration:
				case MinorEmpireOwnershipType.Dead:
					return false;
			}

			if (GetQuestInProgress(initiator.GetEmpire(), minorEmpire) != null)
			{
				FailureInfo.Add(FailureFlags.MinorFactionQuestAlreadyInProgress, failureInfos);
				return false;
			}
		}
		#endregion

		// Runs after the local checks, so when one of those fails the base adds no flags of its
		// own.
		if (base.CheckContext(initiator, context, failureInfos) == false)
		{
			return false;
		}


		return true;
	}
	#endregion
}
