/// <summary>
/// The banner of the game overlay holding the toggles that open the screens of the inspected empire.
/// </summary>
public class ControlBanner : GuiPanel
{
	public AgeTransform TogglesTable;

	public Empire InspectedEmpire { get; private set; }

	public void BindInspectedEmpire(Empire empire)
	{
		this.InspectedEmpire = empire;
		this.Dirty = true;
	}

	public void UnbindInspectedEmpire()
	{
		this.InspectedEmpire = null;
	}

	public void OnControlBannerToggle(GuiScreen screen)
	{
		if (screen.Shown)
		{
			Gui.GuiService.HideWindow(screen);
		}
		else
		{
			Gui.GuiService.ShowWindow(screen);
		}
	}
}
