/// <summary>
/// The academy's side panel of information about the inspected empire's heroes.
/// </summary>
public class AcademyInfoSidePanel : SidePanel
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
