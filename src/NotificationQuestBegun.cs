/*
 * Builds the notification shown when a quest begins, and tracks whether the quest's choice has
 * been answered. Bind takes the quest and empire from an EventOnQuest and rejects quests whose
 * participant is inactive, deed-category quests and hidden quests. It then records whether the
 * quest is in a choice, whether it is a multi quest and the turn it arrived. Those flags drive
 * IsDismissible and SoftEndTurnBlocker, and SerializeAttributes saves and restores them.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class NotificationQuestBegun : NotificationQuest
{
	/// <summary>
	/// Progress of the player's answer to the quest choice; Bind resets it to NotChosen.
	/// </summary>
	public enum ChoiceProcessingState
	{
		NotChosen,
		Chosen,
		Processed
	}

	public ChoiceProcessingState ChoiceState { get; set; }

	public bool HasChoice { get; private set; }

	public bool IsMultiQuest { get; private set; }

	public override bool IsDismissible
	{
		get
		{
			// Only a quest with a choice that is not forced and not multi can refuse dismissal. It
			// becomes dismissible once TurnsBeforeAutoDismiss is zero or below, or once the quest
			// stops waiting for a choice; for example 2 turns left with the quest still waiting
			// gives false.
			if (!CanForceDismiss && HasChoice && !IsMultiQuest)
			{
				bool isDismissible = TurnsBeforeAutoDismiss <= 0;
				if (Quest != null)
				{
					isDismissible = (isDismissible || !Quest.IsWaitingForUserChoice());
				}
				return isDismissible;
			}
			return true;
		}
	}

	/// <summary>
	/// Soft-blocks end of turn while a choice exists and nothing has been chosen yet.
	/// </summary>
	public override bool SoftEndTurnBlocker => HasChoice && ChoiceState == ChoiceProcessingState.NotChosen;

	public override bool HasLocation => true;

	public int TurnWhenReceived { get; private set; }

	public NotificationQuestBegun()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<QuestBegunNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventOnQuest eventOnQuest = gameEvent as EventOnQuest;
		Quest quest = null;
		Empire empire = null;
		if (eventOnQuest != null)
		{
			quest = eventOnQuest.Quest;
			empire = (eventOnQuest.Empire as Empire);
		}
		else
		{
			global::Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[2]
			{
				((object)this).GetType().ToString(),
				((object)gameEvent).GetType().ToString()
			});
			return false;
		}
		Gui.AssertNotNull(quest);
		Gui.AssertNotNull(empire);
		if (!quest.IsParticipantActive)
		{
			return false;
		}
		if (quest.QuestDefinition.Name == QuestDefinition.CategoryDeed || quest.QuestDefinition.Hidden)
		{
			return false;
		}
		Quest = quest;
		Empire = empire;
		HasChoice = Quest.IsInChoice();
		// A multi quest is always dismissible, whatever its choice state.
		IsMultiQuest = (Quest.QuestDefinition.QuestTriggeringContext.Type == QuestTriggeringContextType.Multi);
		ChoiceState = ChoiceProcessingState.NotChosen;
		IEndTurnService service = Services.GetService<IEndTurnService>();
		Gui.AssertNotNull(service);
		TurnWhenReceived = service.Turn;
		return true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		ChoiceState = serializer.SerializeAttribute<ChoiceProcessingState>("ChoiceState", ChoiceState);
		HasChoice = serializer.SerializeAttribute<bool>("HasChoice", HasChoice);
		// The multi-quest flag is stored under the key "IsVote", so saves depend on that name.
		IsMultiQuest = serializer.SerializeAttribute<bool>("IsVote", IsMultiQuest);
		TurnWhenReceived = serializer.SerializeAttribute<int>("TurnWhenReceived", TurnWhenReceived);
	}
}
