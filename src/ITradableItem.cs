/// <summary>
/// Pairs a GUI tradable with the toggle control that shows it.
/// </summary>
public interface ITradableItem
{
	IGuiTradable GuiTradable { get; }

	AgeControlToggle Toggle { get; }
}
