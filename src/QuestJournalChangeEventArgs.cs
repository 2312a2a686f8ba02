using System;

/// <summary>
/// A quest entered, left or changed in an empire's quest journal.
/// </summary>
public class QuestJournalChangeEventArgs : EventArgs
{
	public QuestJournalChangeEventArgs(QuestJournalChangeAction action, Quest quest)
	{
		this.Action = action;
		this.Quest = quest;
	}

	public QuestJournalChangeAction Action { get; private set; }

	// Null when the whole journal was refreshed.
	public Quest Quest { get; private set; }
}

public enum QuestJournalChangeAction
{
	Started,
	Completed,
	VisibilityChanged,
	Refreshed
}
