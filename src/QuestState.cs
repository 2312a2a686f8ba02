/// <summary>
/// Where a quest or step stands; QuestStep starts at InProgress.
/// </summary>
public enum QuestState
{
	InProgress,
	Completed,
	Failed,
	Blocked
}
