/// <summary>
/// The construction queue of a star system.
/// </summary>
public class StarSystemQueuePanel : GuiPanel
{
	public AgeControlButton ExpandButton;

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.Dirty = true;
	}

	public void Unbind()
	{
		this.ColonizedStarSystem = null;
	}
}
