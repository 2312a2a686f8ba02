// The game's panel DownloadDumpsOverlayPanel.
public class DownloadDumpsOverlayPanel : GuiPanel
{
	public int DumpFilesGathered { get; private set; }

	public int DumpFilesToGather { get; private set; }

	// Progress shown as "gathered / to gather".
	public void SetProperties(int dumpFilesGathered, int dumpFilesToGather)
	{
		this.DumpFilesGathered = dumpFilesGathered;
		this.DumpFilesToGather = dumpFilesToGather;
	}
}
