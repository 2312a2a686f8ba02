/// <summary>
/// Values of a triggering context's Type: Solo or Multi.
/// </summary>
public enum QuestTriggeringContextType
{
	Solo,
	Multi
}
