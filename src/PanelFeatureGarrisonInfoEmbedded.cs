/*
 * Extends the garrison info panel with offensive and defensive military power. After the base Bind
 * fills the shared fields, this one rechecks the target cast, writes both values and appends honor
 * markers. The offensive label can carry the kamikaze marker; the defensive label never does.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

public class PanelFeatureGarrisonInfoEmbedded : PanelFeatureGarrisonInfo
{
	public AgePrimitiveLabel OffensivePowerLabel;
	public AgePrimitiveLabel DefensivePowerLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);

		IGarrisonInfoProvider garrisonInfoProvider = this.target as IGarrisonInfoProvider;
		if (garrisonInfoProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IGarrisonInfoProvider.", this.target);
			return;
		}

		this.OffensivePowerLabel.Text = garrisonInfoProvider.OffensiveMilitaryPower.ToString(0, false, false);
		this.DefensivePowerLabel.Text = garrisonInfoProvider.DefensiveMilitaryPower.ToString(0, false, false);

		PanelFeatureGarrisonInfo.AddHonorActionBonusesToLabel(this.OffensivePowerLabel, garrisonInfoProvider.HasFakeMilitaryPower, garrisonInfoProvider.ShowHonorFleetBonuses, garrisonInfoProvider.ShowIsKamikaze);
		PanelFeatureGarrisonInfo.AddHonorActionBonusesToLabel(this.DefensivePowerLabel, garrisonInfoProvider.HasFakeMilitaryPower, garrisonInfoProvider.ShowHonorFleetBonuses, false);
	}
}
