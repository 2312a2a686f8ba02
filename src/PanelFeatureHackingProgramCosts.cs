/*
 * Shows a hacking program's final costs for the empire in the context. Bind needs the target to be
 * an IHackingProgramCostsProvider and the context to be an ICostResolutionContext with an Empire.
 * An empty cost string hides the panel. Otherwise the sign of the cost alteration picks the
 * message: positive gives the red malus title, negative gives the green bonus title, and zero
 * hides the message.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureHackingProgramCosts : GuiPanelFeature
{
	public AgePrimitiveLabel CostsLabel;
	public AgePrimitiveLabel BonusMessageLabel;

	public PanelFeatureHackingProgramCosts()
	{
	}

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);

		if (target == null)
		{
			this.FailAndHide("Target is null.");
			return;
		}
		if (context == null)
		{
			this.FailAndHide("Context is null.");
			return;
		}
		
		IHackingProgramCostsProvider costsProvider = this.target as IHackingProgramCostsProvider;
		if (costsProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IHackingProgramCostsProvider.", this.target);
			return;
		}

		ICostResolutionContext costResolutionContext = this.context as ICostResolutionContext;
		if (costResolutionContext == null)
		{
			this.FailAndHide("Context '{0}' is not a ICostResolutionContext.", this.context);
			return;
		}
		if (costResolutionContext.Empire == null)
		{
			this.FailAndHide("Context '{0}' has no Empire.", this.context);
			return;
		}

		string finalCostsString = costsProvider.GetFinalCostsString(costResolutionContext);
		if (string.IsNullOrEmpty(finalCostsString))
		{
			this.AgeTransform.Visible = false;
		}
		else
		{
			this.CostsLabel.Text = finalCostsString;

			float costAlteration = costsProvider.GetCostAlteration(costResolutionContext);
			// An exact zero hides the message; any non-zero value, however small, shows it.
			if (costAlteration != 0)
			{
				this.BonusMessageLabel.Visible = true;
				this.BonusMessageLabel.TintColor = costAlteration > 0 ? Gui.ColorNegativeRed : Gui.ColorPositiveGreen;
				this.BonusMessageLabel.Text = Gui.Localize(costAlteration > 0 ? "%PanelFeatureHackingProgramCostsMalusTitle" : "%PanelFeatureHackingProgramCostsBonusTitle");
			}
			else
			{
				this.BonusMessageLabel.Visible = false;
			}

			//Force the new size of this panel
			this.AgeTransform.ArrangeChildren();
		}
	}
}
