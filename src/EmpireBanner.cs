/// <summary>
/// The banner of the game overlay showing the inspected empire's resources.
/// </summary>
public class EmpireBanner : GuiPanel
{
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
}
