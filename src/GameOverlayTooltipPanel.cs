/// <summary>
/// The tooltip panel of the game overlay; it follows its parent window's load and visibility.
/// </summary>
public class GameOverlayTooltipPanel : GuiBehaviour
{
	public bool IsLoaded { get; private set; }

	public bool IsParentShown { get; private set; }

	public void Load()
	{
		this.IsLoaded = true;
	}

	public void Unload()
	{
		this.IsParentShown = false;
		this.IsLoaded = false;
	}

	public void OnParentShow()
	{
		this.IsParentShown = true;
	}

	public void OnParentHide()
	{
		this.IsParentShown = false;
	}
}
