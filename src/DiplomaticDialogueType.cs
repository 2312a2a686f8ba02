/// <summary>
/// Kind of line a diplomatic portrait says.
/// </summary>
public enum DiplomaticDialogueType
{
	Mood
}
