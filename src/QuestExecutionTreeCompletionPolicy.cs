/// <summary>
/// Names three completion policies, First, Any and All, declared in that order, so their underlying
/// values are 0, 1 and 2.
/// </summary>
public enum QuestExecutionTreeCompletionPolicy
{
	First,
	Any,
	All
}
