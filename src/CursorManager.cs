/// <summary>
/// Names shared by the galaxy cursors: the layer of the lines (lanes) between nodes.
/// </summary>
public static class CursorManager
{
	public const string LineLayerName = "Line";
}
