/*
 * Puts the content string given to Bind into the title label, whatever the target is.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureGarrisonListTitle : GuiPanelFeatureContainer
{
	public AgePrimitiveLabel TitleLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		this.TitleLabel.Text = content;
	}
}
