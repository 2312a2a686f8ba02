// The game's panel DownloadDumpsOverlayPanel.
public class DownloadDumpsOverlayPanel : GuiPanel
{
}
