/*
 * Binds a toggle and a label to a checkbox line definition, with the toggle state read from the
 * application registry.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Runtime.CompilerServices;

public class ScanViewCheckboxLine : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public AgePrimitiveLabel Label;

	private GuiWindow client;

	private ScanViewCheckboxLineGuiElement checkboxLineGuiElement;

	public void Bind(GuiWindow client, ScanViewCheckboxLineGuiElement guiElement)
	{
		this.client = client;
		this.checkboxLineGuiElement = guiElement;
		this.Label.Text = Gui.Localize(this.checkboxLineGuiElement.Title);
		this.Toggle.OnSwitchMethod = this.checkboxLineGuiElement.OnClickMethod;
		// Sizes the toggle to the label width plus both pixel margins, so a 120-wide label with
		// margins of 8 and 8 gives 136.
		this.Toggle.AgeTransform.Width = this.Label.AgeTransform.Width + this.Label.AgeTransform.PixelMarginLeft + this.Label.AgeTransform.PixelMarginRight;
		this.Refresh();
	}

	public void Unbind()
	{
		this.client = null;
		this.checkboxLineGuiElement = null;
	}

	/// <summary>
	/// Needs a bound element; it reads RegistryPath and passes false as the default.
	/// </summary>
	public void Refresh()
	{
		this.Toggle.State = Application.Registry.GetValue<bool>(this.checkboxLineGuiElement.RegistryPath, false);
	}
}
