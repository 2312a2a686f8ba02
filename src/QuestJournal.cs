/*
 * Keeps one empire's quests in lists keyed by QuestState, each list made on first use, and raises
 * JournalChange after every change. Start and Complete first take the quest out of every list, so
 * moving a quest leaves no copy in its old list. Refresh empties the lists in place and refills
 * them from the state each quest reports.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// The quests of one empire, grouped by their state.
/// </summary>
public class QuestJournal : ISerializable
{
	private readonly Dictionary<QuestState, List<Quest>> questsByState = new Dictionary<QuestState, List<Quest>>();

	/// <summary>
	/// Read-only wrappers over the lists, made once per state. They wrap the live lists, so a
	/// caller holding one sees later changes without asking again.
	/// </summary>
	private readonly Dictionary<QuestState, ReadOnlyCollection<Quest>> readOnlyQuestsByState = new Dictionary<QuestState, ReadOnlyCollection<Quest>>();

	public event EventHandler<QuestJournalChangeEventArgs> JournalChange;

	// The quests in that state (an empty collection when there are none).
	public ReadOnlyCollection<Quest> this[QuestState state]
	{
		get
		{
			return this.Read(state);
		}
	}

	public ReadOnlyCollection<Quest> Read(QuestState state)
	{
		ReadOnlyCollection<Quest> quests;
		if (!this.readOnlyQuestsByState.TryGetValue(state, out quests))
		{
			quests = this.GetList(state).AsReadOnly();
			this.readOnlyQuestsByState[state] = quests;
		}
		return quests;
	}

	public void Start(Quest quest)
	{
		this.RemoveFromAll(quest);
		this.GetList(QuestState.InProgress).Add(quest);
		this.OnJournalChange(QuestJournalChangeAction.Started, quest);
	}

	// Files the quest under the state it ended with.
	public void Complete(Quest quest)
	{
		this.RemoveFromAll(quest);
		// Files the quest by its own State, so that State must already hold the final outcome. A
		// quest still InProgress would land back in the in-progress list.
		this.GetList(quest.State).Add(quest);
		this.OnJournalChange(QuestJournalChangeAction.Completed, quest);
	}

	// Rebuilds the journal from the empire's quests (after a load).
	public void Refresh(IEnumerable<Quest> quests)
	{
		foreach (List<Quest> list in this.questsByState.Values)
		{
			// The lists are cleared rather than replaced, so read-only views handed out earlier
			// stay tied to them.
			list.Clear();
		}
		if (quests != null)
		{
			foreach (Quest quest in quests)
			{
				this.GetList(quest.State).Add(quest);
			}
		}
		this.OnJournalChange(QuestJournalChangeAction.Refreshed, null);
	}

	public bool HasVisibleQuests()
	{
		foreach (List<Quest> list in this.questsByState.Values)
		{
			for (int index = 0; index < list.Count; index++)
			{
				if (list[index].Visible)
				{
					return true;
				}
			}
		}
		return false;
	}

	public void SetQuestAutomaticVisible(Quest quest, bool visible)
	{
		// When nothing changes, the quest is not notified and no event is raised.
		if (quest.Visible == visible)
		{
			return;
		}
		quest.Visible = visible;
		quest.NotifyQuestUpdated();
		this.OnJournalChange(QuestJournalChangeAction.VisibilityChanged, quest);
	}

	public List<Quest> GetQuestByCategory(StaticString category)
	{
		List<Quest> result = new List<Quest>();
		foreach (List<Quest> list in this.questsByState.Values)
		{
			for (int index = 0; index < list.Count; index++)
			{
				// Quests without a definition are skipped.
				if (list[index].QuestDefinition != null && list[index].QuestDefinition.Category == category)
				{
					result.Add(list[index]);
				}
			}
		}
		return result;
	}

	// The journal keeps nothing of its own in a save: it is rebuilt from the quest repository.
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	private List<Quest> GetList(QuestState state)
	{
		List<Quest> list;
		if (!this.questsByState.TryGetValue(state, out list))
		{
			list = new List<Quest>();
			this.questsByState[state] = list;
		}
		return list;
	}

	private void RemoveFromAll(Quest quest)
	{
		foreach (List<Quest> list in this.questsByState.Values)
		{
			list.Remove(quest);
		}
	}

	private void OnJournalChange(QuestJournalChangeAction action, Quest quest)
	{
		if (this.JournalChange != null)
		{
			this.JournalChange(this, new QuestJournalChangeEventArgs(action, quest));
		}
	}
}
