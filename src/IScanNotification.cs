/// <summary>
/// A notification that acts when its item is opened in the scan view.
/// </summary>
public interface IScanNotification
{
	void OnActivate();
}
