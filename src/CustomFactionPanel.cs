/*
 * A GUI panel holding property and path tag filters and an honor flag.
 */
using Cyrotor;

public class CustomFactionPanel : GuiPanel, IPropertyFilterProvider
{
	public StaticString[] PropertyFilters { get; set; }

	public StaticString[] PathTagFilters { get; set; }

	public bool CanUseHonor { get; set; }
}
