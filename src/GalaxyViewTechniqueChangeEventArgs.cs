/// <summary>
/// Event data holding the galaxy view technique that GalaxyView has just made current.
/// </summary>
public class GalaxyViewTechniqueChangeEventArgs : System.EventArgs
{
	public GalaxyViewTechniqueChangeEventArgs(GalaxyViewTechnique galaxyViewTechnique)
	{
		this.GalaxyViewTechnique = galaxyViewTechnique;
	}

	public GalaxyViewTechnique GalaxyViewTechnique { get; private set; }
}
