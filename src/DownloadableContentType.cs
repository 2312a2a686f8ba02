/// <summary>
/// The kind of a downloadable content. The DLC window uses the values as tab indices.
/// </summary>
public enum DownloadableContentType
{
	DLC,
	Exclusive,
	Personal
}
