/*
 * Marks a panel feature as pure spacing by always reporting IsSpacing as true.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureSpacing : GuiPanelFeature
{
	public override bool IsSpacing
	{
		get
		{
			return true;
		}
	}
}
