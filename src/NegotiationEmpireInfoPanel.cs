/// <summary>
/// Panel showing an empire during a negotiation, as seen by another empire when one is given.
/// </summary>
public class NegotiationEmpireInfoPanel : GuiPanel
{
	public GuiEmpire GuiEmpire { get; private set; }

	public GuiEmpire ObserverGuiEmpire { get; private set; }

	public void Bind(GuiEmpire guiEmpire, GuiEmpire observerGuiEmpire = null)
	{
		this.GuiEmpire = guiEmpire;
		this.ObserverGuiEmpire = observerGuiEmpire;
		this.Dirty = true;
	}

	public void Unbind()
	{
		this.GuiEmpire = null;
		this.ObserverGuiEmpire = null;
	}
}
