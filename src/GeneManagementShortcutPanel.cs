/// <summary>
/// The shortcut of the game overlay to the gene management of the inspected empire.
/// </summary>
public class GeneManagementShortcutPanel : GuiPanel
{
	public Empire Empire { get; private set; }

	public void Bind(Empire empire)
	{
		this.Empire = empire;
		this.Dirty = true;
	}

	public void Unbind()
	{
		this.Empire = null;
	}
}
