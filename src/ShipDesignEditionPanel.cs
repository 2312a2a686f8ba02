/// <summary>
/// The panel where a ship design is edited; its slot items filter the modules by category.
/// </summary>
public class ShipDesignEditionPanel : GuiPanel
{
	public enum ModuleCategoryFilter
	{
		All
	}
}
