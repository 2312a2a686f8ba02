/*
 * Shows the window's background as a movie or, when video is disabled on the command line or no
 * default movie is configured, as a static image. When the window finishes hiding the movie is
 * paused, and when it starts showing again the movie resumes.
 */
using System.Collections;
using UnityEngine;

public class GameScreenBackgroundWindow : GuiWindow
{
	public AgePrimitiveImage FallbackBackground;

	public AgePrimitiveAVProMovie AVProMovie;

	protected override IEnumerator Load()
	{
		yield return LoadBase();
		WindowGuiElement windowGuiElement = Gui.GetGuiElement(GetType().ToString()) as WindowGuiElement;
		Gui.AssertNotNull(windowGuiElement);
		string movieName = string.Empty;
		// With no movie table the name stays empty, which selects the static image below.
		if (windowGuiElement.Movies != null)
		{
			movieName = windowGuiElement.Movies[Gui.MovieType.Default];
		}
		if (GameApplication.CommandLineArguments.NoVideo || string.IsNullOrEmpty(movieName))
		{
			FallbackBackground.Visible = true;
			AVProMovie.AgeTransform.Visible = false;
			FallbackBackground.Image = Gui.GetTexture(windowGuiElement, Gui.ImageSize.Large, null);
		}
		else
		{
			// The movie branch clears the fallback image, so no texture is held while the movie
			// plays.
			AVProMovie.MovieName = movieName;
			FallbackBackground.Visible = false;
			FallbackBackground.Image = null;
			AVProMovie.AgeTransform.Visible = true;
		}
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		if (!GameApplication.CommandLineArguments.NoVideo)
		{
			AVProMovie.PauseMovie();
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		if (!GameApplication.CommandLineArguments.NoVideo)
		{
			AVProMovie.ResumeMovie();
		}
	}

    private IEnumerator LoadBase()
    {
        return base.Load();
    }
}
