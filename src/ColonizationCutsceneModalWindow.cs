// The game's modal window that plays the colonization cutscene.
public class ColonizationCutsceneModalWindow : CutsceneModalWindow
{
	public Planet Planet { get; private set; }

	public void Bind(Planet planet)
	{
		this.Planet = planet;
	}
}
