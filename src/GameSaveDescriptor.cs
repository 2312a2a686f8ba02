/// <summary>
/// A save file as the game knows it: where it is and the title it was saved under.
/// </summary>
public class GameSaveDescriptor
{
	public GameSaveDescriptor(string sourceFileName, string title)
	{
		this.SourceFileName = sourceFileName;
		this.Title = title;
	}

	public string SourceFileName { get; private set; }

	public string Title { get; private set; }
}
