// The game's side panel of the representatives of a colonized star system.
public class RepresentativesStarSystemSidePanel : SidePanel
{
	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public void Unbind()
	{
		this.ColonizedStarSystem = null;
	}
}
