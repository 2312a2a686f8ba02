/// <summary>
/// Who decides whether a downloadable content is on in a session.
/// </summary>
public enum DownloadableContentSharing
{
	None,
	SharedByServer
}
