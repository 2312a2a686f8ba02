// The game's modal window that plays a cutscene.
public class CutsceneModalWindow : GuiModalWindow
{
	private System.Action onMovieEnded;

	public string MoviePath { get; private set; }

	public bool IsModal { get; private set; }

	// Ends the video cursor that was set before the cutscene was shown.
	public static void RemoveCursorKeyVideo()
	{
		IMouseCursorService mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
		if (mouseCursorService != null)
		{
			mouseCursorService.RemoveKey("Video");
		}
	}

	public void ShowWindow(string moviePath, System.Action onMovieEnded, bool isModal)
	{
		this.MoviePath = moviePath;
		this.onMovieEnded = onMovieEnded;
		this.IsModal = isModal;
		this.Show(false);
	}

	// The movie ends when the window closes; the callback runs once.
	protected override void OnEndHide()
	{
		base.OnEndHide();
		System.Action callback = this.onMovieEnded;
		this.onMovieEnded = null;
		if (callback != null)
		{
			callback();
		}
	}
}
