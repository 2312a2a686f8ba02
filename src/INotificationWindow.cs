/// <summary>
/// What the notification panels need to know of a notification window.
/// </summary>
public interface INotificationWindow
{
	AgeTransform AgeTransform { get; }

	bool Visible { get; }

	bool Showing { get; }

	bool Hiding { get; }
}
