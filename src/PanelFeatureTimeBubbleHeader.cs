/*
 * Shows a time bubble's title, wrapped and truncated only past two lines, plus a "created by" line
 * colored for the creating empire when the target also provides one. A target without a title only
 * logs a warning and shows a placeholder of the form "<target> Title" instead of hiding.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;


public class PanelFeatureTimeBubbleHeader : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		ITitleProvider titleProvider = this.target as ITitleProvider;
		if (titleProvider == null)
		{
			Gui.LogWarning(base.GetType() + ": Target '{0}' is not a ITitleProvider.", new object[]
			{
				this.target
			});
			this.TitleLabel.Text = string.Format("{0} Title", target);
			return;
		}
		this.TitleLabel.WordWrap = true;
		// Truncation is switched off before the text is set, so TextLines counts the full wrapped
		// title. It is turned back on only when that count exceeds two.
		this.TitleLabel.AutoTruncate = false;
		this.TitleLabel.Text = titleProvider.Title;
		this.TitleLabel.AutoTruncate = (this.TitleLabel.TextLines.Count > 2);
		this.TitleLabel.AgeTransform.PercentBottom = 100f;
		IEmpireProvider empireProvider = this.target as IEmpireProvider;
		// Without an empire, the created-by label is not assigned here.
		if (empireProvider != null && empireProvider.Empire != null)
		{
			GuiEmpire guiEmpire = new GuiEmpire(empireProvider.Empire);
			this.CreatedByLabel.Text = Gui.Localize("%PanealFeatureTimeBubbleCreatedByTitle") + " " + GuiEmpire.Colorize(empireProvider.Empire, guiEmpire.LocalizedName);
		}
	}

	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveLabel CreatedByLabel;
}
