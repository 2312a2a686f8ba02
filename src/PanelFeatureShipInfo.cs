/*
 * Fills a ship tooltip panel from an IShipInfoProvider target, failing and hiding when the target
 * is null or of another type. Bind then runs four refresh steps in order: identity rows, plain
 * stat labels, fighter and bomber counts, and the two power balance gauges. Each optional row is
 * shown only when the provider has data for it. The info table, and then the whole panel, are
 * arranged after the rows have their final visibility.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class PanelFeatureShipInfo : GuiPanelFeature
{
	public AgeTransform ShipInformationTable;

	public AgeTransform ShipRoleGroup;

	public AgePrimitiveImage ShipRoleIcon;

	public AgePrimitiveLabel ShipRoleLabel;

	public AgeTransform ShipSizeGroup;

	public AgePrimitiveImage ShipSizeIcon;

	public AgePrimitiveLabel ShipSizeLabel;

	public AgeTransform ShipLevelGroup;

	public AgePrimitiveImage ShipLevelIcon;

	public AgePrimitiveLabel ShipLevelLabel;

	public AgeTransform ShipExperienceGroup;

	public ProgressGauge ShipExperienceGauge;

	public AgePrimitiveLabel ShipExperienceValue;

	public AgeTransform AutomatedShipCargoGroup;

	public AgePrimitiveLabel AutomatedShipCargoLabel;

	public AgeTransform ShipProbeGroup;

	public AgePrimitiveLabel ShipProbeValue;

	public AgePrimitiveLabel HealthLabel;

	public AgePrimitiveLabel ManpowerLabel;

	public AgePrimitiveLabel MovementPointsLabel;

	public AgePrimitiveLabel CommandPointsLabel;

	public AgeTransform FighterBomberGroup;

	public AgePrimitiveLabel FighterLabel;

	public AgePrimitiveLabel BomberLabel;

	public AgePrimitiveLabel OffensivePowerLabel;

	public AgePrimitiveLabel DefensivePowerLabel;

	public RepartitionHorizontalGauge OffensiveBalanceGauge;

	public RepartitionHorizontalGauge DefensiveBalanceGauge;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			base.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IShipInfoProvider shipInfoProvider = this.target as IShipInfoProvider;
		if (shipInfoProvider == null)
		{
			base.FailAndHide("Target is not a IShipInfoProvider.", new object[0]);
			return;
		}
		this.RefreshShipInformation(shipInfoProvider);
		// Runs right after the identity rows have set their visibility, so the table layout
		// matches the rows actually shown.
		this.ShipInformationTable.ArrangeChildren(false);
		this.RefreshSimpleStats(shipInfoProvider);
		this.RefreshFighterBomber(shipInfoProvider);
		this.RefreshPowerBalanceGauge(shipInfoProvider);
		// Final layout pass, run last so it sees every label and group set by the refresh steps.
		base.AgeTransform.ArrangeChildren(false);
	}

	/// <summary>
	/// Every identity row follows one pattern. The row is shown with an icon and title looked up
	/// from the provider's key through Gui.GetTexture and Gui.GetTitle, or it is hidden when that
	/// key is null or empty.
	/// </summary>
	private void RefreshShipInformation(IShipInfoProvider shipInfoProvider)
	{
		if (!StaticString.IsNullOrEmpty(shipInfoProvider.Role))
		{
			this.ShipRoleGroup.Visible = true;
			this.ShipRoleIcon.Image = Gui.GetTexture(shipInfoProvider.Role, Gui.ImageSize.Small, null);
			this.ShipRoleLabel.Text = Gui.GetTitle(shipInfoProvider.Role);
		}
		else
		{
			this.ShipRoleGroup.Visible = false;
		}
		if (!StaticString.IsNullOrEmpty(shipInfoProvider.Size))
		{
			this.ShipSizeGroup.Visible = true;
			this.ShipSizeIcon.Image = Gui.GetTexture(shipInfoProvider.Size, Gui.ImageSize.Small, null);
			this.ShipSizeLabel.Text = Gui.GetTitle(shipInfoProvider.Size);
		}
		else
		{
			this.ShipSizeGroup.Visible = false;
		}
		// Experience display depends on the level key: without a level, both the level group and
		// the experience group are hidden.
		if (!StaticString.IsNullOrEmpty(shipInfoProvider.Level))
		{
			this.ShipLevelGroup.Visible = true;
			this.ShipLevelIcon.Image = Gui.GetTexture(shipInfoProvider.Level, Gui.ImageSize.Small, null);
			this.ShipLevelLabel.Text = Gui.GetTitle(shipInfoProvider.Level);
			this.ShipExperienceGroup.Visible = true;
			float currentExperience = shipInfoProvider.CurrentExperience;
			float nextLevelExperience = shipInfoProvider.NextLevelExperience;
			float experiencePerTurn = shipInfoProvider.ExperiencePerTurn;
			this.ShipExperienceGauge.Refresh(0f, nextLevelExperience, currentExperience, experiencePerTurn);
			// Current experience is floored and the threshold ceiled, so 12.7 of 30.2 becomes 12
			// and 31. A value still below its threshold never reads as equal to it.
			this.ShipExperienceValue.Text = string.Format("{0}/{1}", Mathf.Floor(currentExperience).ToString(0, false, false), Mathf.Ceil(nextLevelExperience).ToString(0, false, false));
		}
		else
		{
			this.ShipLevelGroup.Visible = false;
			this.ShipExperienceGroup.Visible = false;
		}
		string automatedShipCargo = shipInfoProvider.AutomatedShipCargo;
		if (!string.IsNullOrEmpty(automatedShipCargo))
		{
			this.AutomatedShipCargoGroup.Visible = true;
			this.AutomatedShipCargoLabel.Text = automatedShipCargo;
		}
		else
		{
			this.AutomatedShipCargoGroup.Visible = false;
		}
		// The probe row appears only for a positive capacity, showing current over maximum, such
		// as 2/5.
		if (shipInfoProvider.MaximumProbeStock > 0f)
		{
			string probeStockText = string.Format("{0}{1}{2}", shipInfoProvider.CurrentProbeStock.ToString(0, false, false), "/", shipInfoProvider.MaximumProbeStock.ToString(0, false, false));
			this.ShipProbeGroup.Visible = true;
			this.ShipProbeValue.Text = probeStockText;
		}
		else
		{
			this.ShipProbeGroup.Visible = false;
		}
	}

	/// <summary>
	/// Stat texts come from the provider by stat key. AddHonorActionBonusesToLabel gets a different
	/// mix of the provider's flags per label. Health gets HasFakeHealth only and movement
	/// ShowHonorFleetBonuses only. Both power labels get HasFakeMilitaryPower and
	/// ShowHonorFleetBonuses, and only offensive power also gets ShowIsKamikaze. Manpower and
	/// command points get none.
	/// </summary>
	private void RefreshSimpleStats(IShipInfoProvider shipInfoProvider)
	{
		this.HealthLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatHealth, false);
		PanelFeatureGarrisonInfo.AddHonorActionBonusesToLabel(this.HealthLabel, shipInfoProvider.HasFakeHealth, false, false);
		this.ManpowerLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatManpower, false);
		this.MovementPointsLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatMovement, false);
		PanelFeatureGarrisonInfo.AddHonorActionBonusesToLabel(this.MovementPointsLabel, false, shipInfoProvider.ShowHonorFleetBonuses, false);
		this.CommandPointsLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatCommandPoints, false);
		this.OffensivePowerLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatOffensiveMilitaryPower, false);
		PanelFeatureGarrisonInfo.AddHonorActionBonusesToLabel(this.OffensivePowerLabel, shipInfoProvider.HasFakeMilitaryPower, shipInfoProvider.ShowHonorFleetBonuses, shipInfoProvider.ShowIsKamikaze);
		this.DefensivePowerLabel.Text = shipInfoProvider.GetStatValue(GuiShipDesign.ShipStatDefensiveMilitaryPower, false);
		PanelFeatureGarrisonInfo.AddHonorActionBonusesToLabel(this.DefensivePowerLabel, shipInfoProvider.HasFakeMilitaryPower, shipInfoProvider.ShowHonorFleetBonuses, false);
	}

	/// <summary>
	/// Both counts are always written; only the group's visibility depends on them.
	/// </summary>
	private void RefreshFighterBomber(IShipInfoProvider shipInfoProvider)
	{
		float fighterUnitsCount = shipInfoProvider.FighterUnitsCount;
		float bomberUnitsCount = shipInfoProvider.BomberUnitsCount;
		this.FighterLabel.Text = fighterUnitsCount.ToString(0, false, false);
		this.BomberLabel.Text = bomberUnitsCount.ToString(0, false, false);
		// float.Epsilon is the smallest positive float, so the group shows when either count is
		// above zero; with 0 fighters and 0 bombers it is hidden.
		this.FighterBomberGroup.Visible = (fighterUnitsCount > float.Epsilon || bomberUnitsCount > float.Epsilon);
	}

	/// <summary>
	/// Offense is split into kinetic plus missile against laser plus beam, and defense into plating
	/// against shield. For kinetic 10, missile 5, laser 20 and beam 0, the offensive gauge gets
	/// total 35 with parts 15 and 20. Plating 8 and shield 12 give total 20 with parts 8 and 12.
	/// </summary>
	private void RefreshPowerBalanceGauge(IShipInfoProvider shipInfoProvider)
	{
		float kineticMissilePower = shipInfoProvider.KineticPower + shipInfoProvider.MissilePower;
		float laserBeamPower = shipInfoProvider.LaserPower + shipInfoProvider.BeamPower;
		float totalOffensivePower = kineticMissilePower + laserBeamPower;
		this.OffensiveBalanceGauge.Refresh(totalOffensivePower, kineticMissilePower, laserBeamPower);
		float totalAbsorption = shipInfoProvider.PlatingAbsorption + shipInfoProvider.ShieldAbsorption;
		this.DefensiveBalanceGauge.Refresh(totalAbsorption, shipInfoProvider.PlatingAbsorption, shipInfoProvider.ShieldAbsorption);
	}
}
