/// <summary>
/// Debug settings for network games: the tool that compares two turn dumps after a desync, and
/// whether desync reports open and dumps are always downloaded.
/// </summary>
public class NetworkDebug
{
	private static NetworkDebug instance;

	public static NetworkDebug Instance
	{
		get
		{
			if (NetworkDebug.instance == null)
			{
				NetworkDebug.instance = new NetworkDebug();
			}
			return NetworkDebug.instance;
		}
	}

	public string MergeToolPath { get; set; }

	public string MergeArgsFormat { get; set; }

	public bool ForceDownloadDumps { get; set; }

	public bool OpenDesyncReport { get; set; }
}
