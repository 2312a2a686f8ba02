/*
 * Shows the gameplay description of the target's GUI subcategory. When the target can report a
 * tech requirement and the context is a Planet colonized by the active player's empire, a
 * requirement line is added beneath it.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureAnomalyGameplay : GuiPanelFeature
{
	public AgePrimitiveLabel GameplayLabel;

	public AgePrimitiveLabel FailureLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IGuiCategoryProvider guiCategoryProvider = this.target as IGuiCategoryProvider;
		if (guiCategoryProvider == null)
		{
			FailAndHide("Target '{0}' is not a IGuiCategoryProvider.", this.target);
			return;
		}
		// An empty subcategory hides the whole row.
		if (string.IsNullOrEmpty(guiCategoryProvider.SubCategory))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		GameplayLabel.Text = Gui.GetDescription(guiCategoryProvider.SubCategory);
		IRequiredTechProvider requiredTechProvider = this.target as IRequiredTechProvider;
		// The failure line is hidden first, so it stays off whenever the provider, planet, colony
		// or text checks below fail.
		FailureLabel.Visible = false;
		if (requiredTechProvider != null && this.context is Planet)
		{
			ColonizedPlanet colonizedPlanet = (this.context as Planet).GetColonizedPlanet(Gui.GetActivePlayerController().Empire, false);
			if (colonizedPlanet != null)
			{
				FailureLabel.Text = requiredTechProvider.GetTechRequirement(colonizedPlanet);
				FailureLabel.Visible = !string.IsNullOrEmpty(FailureLabel.Text);
			}
		}
		base.AgeTransform.ArrangeChildren(false);
	}
}
