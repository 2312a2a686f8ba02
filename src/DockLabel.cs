/// <summary>
/// The galaxy label of one docking slot; clicking it reports the slot to DockLabelsWindow.
/// </summary>
public class DockLabel : GuiBehaviour
{
	public DockingSlotCursorTarget DockingSlot { get; private set; }

	public DockLabelsWindow LabelsWindow { get; private set; }

	public void Bind(DockingSlotCursorTarget dockingSlot, DockLabelsWindow labelsWindow)
	{
		this.DockingSlot = dockingSlot;
		this.LabelsWindow = labelsWindow;
	}

	public void Unbind()
	{
		this.DockingSlot = null;
		this.LabelsWindow = null;
	}

	private void OnClickCB()
	{
		if (this.LabelsWindow != null)
		{
			this.LabelsWindow.OnDockLabelClicked(this);
		}
	}
}
