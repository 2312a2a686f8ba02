using Cyrotor;

/// <summary>
/// Shows a ship design; an editable one can be changed from here, otherwise it is read only.
/// </summary>
public class ShipDesignModalWindow : GuiModalWindow
{
	public static readonly StaticString ReadOnlyLocalization = "%ShipDesignReadOnly";

	public GuiShipDesign GuiShipDesign { get; private set; }

	public bool CanBeEdited { get; private set; }

	public void Bind(GuiShipDesign guiShipDesign, bool canBeEdited)
	{
		this.GuiShipDesign = guiShipDesign;
		this.CanBeEdited = canBeEdited;
		this.Dirty = true;
	}
}
