/*
 * Shows the turns of charge remaining for a target exposing IPlanetDestructionInfosProvider, and
 * hides the panel when no turns remain.
 */
using UnityEngine;

public class PanelFeaturePlanetDestructionInfo : GuiPanelFeature
{
	public AgePrimitiveLabel ChargeValue;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IPlanetDestructionInfosProvider planetDestructionInfosProvider = this.target as IPlanetDestructionInfosProvider;
		if (planetDestructionInfosProvider == null)
		{
			FailAndHide("Target '{0}' is not a IPlanetDestructionInfosProvider.", this.target);
		}
		else
		{
			int remainingChargeTurns = planetDestructionInfosProvider.RemainingChargeTurns;
			// Zero or negative turns hide the panel, but the label is still written with that
			// value, for example "0".
			if (remainingChargeTurns <= 0)
			{
				base.AgeTransform.Visible = false;
			}
			ChargeValue.Text = remainingChargeTurns.ToString();
		}
	}
}
