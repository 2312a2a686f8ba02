// The game's side panel of an outpost star system.
public class OutpostInfoSidePanel : SidePanel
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
