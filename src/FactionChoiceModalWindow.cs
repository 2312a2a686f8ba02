/*
 * Modal window holding a custom faction panel and the selected faction.
 */
using Cyrotor.Unity.Gui;

public class FactionChoiceModalWindow : GuiModalWindow
{
	public CustomFactionPanel CustomFactionPanel;

	public GuiFaction SelectedGuiFaction { get; set; }
}
