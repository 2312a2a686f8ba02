/// <summary>
/// Two kinds of feedback for quest progression: default, or by competitive rank.
/// </summary>
public enum QuestProgressionFeedbackType
{
	Default,
	CompetitiveRank
}
