/// <summary>
/// The game's developer preferences; all off by default.
/// </summary>
public class GamePreferences
{
	// Logs each quest tree step as it runs.
	public bool QuestVerboseMode { get; set; }
}
