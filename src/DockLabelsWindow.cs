using System;

/// <summary>
/// Holds the labels of docking slots on the galaxy map and tells listeners which one was clicked.
/// </summary>
public class DockLabelsWindow : GuiWindow
{
	public event Action<DockLabel> DockLabelClicked;

	public void OnDockLabelClicked(DockLabel dockLabel)
	{
		if (this.DockLabelClicked != null)
		{
			this.DockLabelClicked(dockLabel);
		}
	}
}
