/*
 * Shows a troop's health, damage range and manpower cost and, when ShowDetails is set, its damage
 * multipliers against each troop type and its destruction bonuses. Health and damage are rounded
 * to whole numbers and cost is rounded up, so a cost of 2.1 reads 3. Each detail line hides itself
 * when its value is zero. The panel is then arranged and fitted, never shorter than its minimum
 * height.
 */
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;


public class PanelFeatureTroopStats : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		ITroopInfoProvider troopInfoProvider = this.target as ITroopInfoProvider;
		if (troopInfoProvider == null)
		{
			this.FailAndHide("troopInfoProvider is null.", new object[0]);
			return;
		}
		this.HPLabel.Text = Mathf.Round(troopInfoProvider.MaxHealth).ToString();
		this.DamageLabel.Text = Mathf.Round(troopInfoProvider.MinDamage).ToString() + "-" + Mathf.Round(troopInfoProvider.MaxDamage).ToString();
		if (this.ShowDetails)
		{
			// Multipliers are passed as offsets from 1, so a neutral multiplier of 1 becomes 0 and
			// hides its line.
			this.FormatMultiplierLabel(this.MultiplierAgainstInfantryGroup, this.MultiplierAgainstInfantryLabel, troopInfoProvider.MultiplierAgainstInfantry - 1f, GroundBattleTroopType.Infantry);
			this.FormatMultiplierLabel(this.MultiplierAgainstTankGroup, this.MultiplierAgainstTankLabel, troopInfoProvider.MultiplierAgainstTank - 1f, GroundBattleTroopType.Tank);
			this.FormatMultiplierLabel(this.MultiplierAgainstPlaneGroup, this.MultiplierAgainstPlaneLabel, troopInfoProvider.MultiplierAgainstPlane - 1f, GroundBattleTroopType.Plane);
			this.FormatPercentBonusLabel(this.ImprovementDestructionGroup, this.ImprovementDestructionLabel, troopInfoProvider.ImprovementDestructionBonus, PanelFeatureTroopStats.ImprovementDestructionKey);
			this.FormatPercentBonusLabel(this.PopulationDestructionGroup, this.PopulationDestructionLabel, troopInfoProvider.PopulationDestructionBonus, PanelFeatureTroopStats.PopulationDestructionKey);
		}
		this.CostLabel.Text = Mathf.Ceil(troopInfoProvider.ManPowerCost).ToString();
		base.AgeTransform.ArrangeChildren(false);
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
	}

	/// <summary>
	/// Both references are checked with Unity's overloaded equality, so a missing or destroyed
	/// group or label makes the call do nothing.
	/// </summary>
	private void FormatMultiplierLabel(AgeTransform group, AgePrimitiveLabel label, float value, GroundBattleTroopType troopType)
	{
		if (null != group && null != label)
		{
			group.Visible = (value != 0f);
			// The 0% format multiplies by 100 and rounds: an offset of 0.5 reads "+50%" and -0.2
			// reads "-20%". Negative values carry their own sign, so only positive ones get a
			// plus.
			string multiplierText = string.Format((value <= 0f) ? "{0:0%}" : "+{0:0%}", value);
			label.Text = Gui.Localize(PanelFeatureTroopStats.DamageBonusKey, new object[]
			{
				multiplierText,
				Gui.Localize("%Troop" + troopType.ToString() + "Title")
			});
		}
	}

	/// <summary>
	/// Uses the same show-when-non-zero rule as the multiplier lines, but formats the value through
	/// the ToString extension and passes it to the line's own localization key.
	/// </summary>
	private void FormatPercentBonusLabel(AgeTransform group, AgePrimitiveLabel label, float value, string locKey)
	{
		if (null != group && null != label)
		{
			group.Visible = (value != 0f);
			string percentText = value.ToString(0, true, true);
			label.Text = Gui.Localize(locKey, new object[]
			{
				percentText
			});
		}
	}

	public AgePrimitiveLabel HPLabel;

	public AgePrimitiveLabel DamageLabel;

	public AgeTransform MultiplierAgainstInfantryGroup;

	public AgePrimitiveLabel MultiplierAgainstInfantryLabel;

	public AgeTransform MultiplierAgainstTankGroup;

	public AgePrimitiveLabel MultiplierAgainstTankLabel;

	public AgeTransform MultiplierAgainstPlaneGroup;

	public AgePrimitiveLabel MultiplierAgainstPlaneLabel;

	public AgeTransform ImprovementDestructionGroup;

	public AgePrimitiveLabel ImprovementDestructionLabel;

	public AgeTransform PopulationDestructionGroup;

	public AgePrimitiveLabel PopulationDestructionLabel;

	public AgePrimitiveLabel CostLabel;

	/// <summary>
	/// When this is false, Bind neither updates nor hides the multiplier and destruction lines.
	/// </summary>
	public bool ShowDetails = true;

	private static readonly StaticString DamageBonusKey = "%PanelFeatureTroopMultiplierAgainstTitle";

	private static readonly StaticString ImprovementDestructionKey = "%PanelFeatureTroopImprovementDestructionProbabilityBonus";

	private static readonly StaticString PopulationDestructionKey = "%PanelFeatureTroopPopulationDestructionProbabilityBonus";
}
