// The game's side panel of the research status of the inspected empire.
using System.Collections.Generic;

public class ResearchStatusSidePanel : SidePanel
{
	public Empire InspectedEmpire { get; private set; }

	public List<GuiTechnology2> GuiTechnologiesQueue { get; private set; }

	public void BindInspectedEmpire(Empire inspectedEmpire, List<GuiTechnology2> guiTechnologiesQueue)
	{
		this.InspectedEmpire = inspectedEmpire;
		this.GuiTechnologiesQueue = guiTechnologiesQueue;
	}

	public void UnbindInspectedEmpire()
	{
		this.InspectedEmpire = null;
		this.GuiTechnologiesQueue = null;
	}
}
