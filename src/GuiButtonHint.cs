using Cyrotor.Unity.Gui;

/// <summary>
/// Sits on a button that a missing technology blocks: it holds that technology so a click on the
/// button can lead to it.
/// </summary>
public class GuiButtonHint : GuiBehaviour
{
	public GuiTechnology2 GuiTechnology { get; set; }

	public bool IsActive()
	{
		return this.GuiTechnology != null;
	}

	public bool ActivateHint()
	{
		return this.IsActive();
	}
}
