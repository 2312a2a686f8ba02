/// <summary>
/// The list of what a star system can build; the observer (the star system screen) is told of the
/// player's choices.
/// </summary>
public class StarSystemConstructiblePanel : GuiPanel
{
	public AgeControlButton ExpandButton;

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public IConstructionObserver ConstructionObserver { get; set; }

	/// <summary>
	/// The next show keeps the current filter instead of resetting it.
	/// </summary>
	public bool KeepFilterForNextShow { get; set; }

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
