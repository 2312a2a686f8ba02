/*
 * Shows one contender's side of a ground battle before it starts: manpower, reinforcements,
 * per-troop-type counts and a collapsible details block, all read from the battle's spawn report.
 * Refresh builds the manpower and reinforcement texts and adds tooltip lines for strategy and
 * ghost bonuses, then calls RefreshDetails. For the player's own empire, the bonuses of the
 * selected play are added on top of the report's base values. RefreshTroopCell overrides the base
 * panel's per-troop cell refresh. The details table follows DetailsToggle: its modifiers are reset
 * on show and after each details refresh, and started again by the toggle callback.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GroundBattleContenderSetupPanel : GroundBattleContenderBasePanel
{
	[Header("Details")]
	public AgeControlToggle DetailsToggle;

	public AgeTransform DetailsContentTable;

	public AgeTransform DetailsMinimzedTitle;

	public AgePrimitiveLabel DetailsHealthMultiplierLabel;

	public AgePrimitiveLabel DetailsDamageMultiplierLabel;

	public AgePrimitiveLabel DetailsSpecialLabel;

	[Header("Others")]
	public AgePrimitiveLabel AttackerDefenserLabel;

	public AgeTransform BonusFromGhostsIcon;

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Both modifier sets are reset from the inverse of the toggle state, so on show the toggle
		// and the details table match whatever state the toggle already holds.
		DetailsToggle.AgeTransform.ResetAllModifiers(!DetailsToggle.State, false, true);
		DetailsContentTable.ResetAllModifiers(!DetailsToggle.State, true, true);
	}

	protected override void Refresh()
	{
		base.Refresh();
		GroundBattleSpawnReport spawnReport = base.GroundBattle.SpawnReport;
		// Initial and total manpower are rounded to the nearest whole number, but the limit is
		// rounded up, so a limit of 12.2 shows as 13.
		float initManpower = Mathf.Round(spawnReport.OpponentInitManPowers[base.EmpireOpponentIndex]);
		float totalManpower = Mathf.Round(spawnReport.OpponentTotalManPowers[base.EmpireOpponentIndex]);
		float manpowerLimit = Mathf.Ceil(spawnReport.OpponentManPowerLimits[base.EmpireOpponentIndex]);
		float strategyManpowerLimitBonus = 0f;
		// Strategy bonuses apply only to the player's empire. They are looked up by side (0 for
		// the attacker, 1 for the defender), while the base arrays above use EmpireOpponentIndex.
		if (base.Empire == Gui.PlayerEmpire)
		{
			int opponentIndex = (base.IsAttacker ? 0 : 1);
			// A play with no entry adds nothing; with an entry, an initial 10 and a bonus of 3
			// display as 13.
			if (spawnReport.OpponentAdditionalInitManpower[opponentIndex].AdditionalManpowerByStrategies.ContainsKey(base.SelectedPlayName))
			{
				initManpower += spawnReport.OpponentAdditionalInitManpower[opponentIndex].AdditionalManpowerByStrategies[base.SelectedPlayName];
			}
			if (spawnReport.OpponentAdditionalInitManpower[opponentIndex].AdditionalManpowerLimitByStrategies.ContainsKey(base.SelectedPlayName))
			{
				// The limit bonus is also kept on its own so that its sign can choose the tooltip
				// line and the colour below.
				strategyManpowerLimitBonus = spawnReport.OpponentAdditionalInitManpower[opponentIndex].AdditionalManpowerLimitByStrategies[base.SelectedPlayName];
				manpowerLimit += strategyManpowerLimitBonus;
			}
		}
		string manpowerLimitText = manpowerLimit.ToString(0, false);
		// The tooltip line is appended to the content left by base.Refresh. A positive bonus
		// colours the limit green with a gain icon, a negative one colours it red with a loss
		// icon, and zero leaves it plain.
		if (strategyManpowerLimitBonus > 0f)
		{
			ManpowerLine.AgeTooltip.Content += "\n" + Gui.Localize("%NotificationGroundBattleAssignedTroopsRaisedDescription");
			manpowerLimitText = Gui.ColorizeText(manpowerLimitText + "[positiveImpactWhite]", Gui.ColorPositiveGreen);
		}
		else if (strategyManpowerLimitBonus < 0f)
		{
			ManpowerLine.AgeTooltip.Content += "\n" + Gui.Localize("%NotificationGroundBattleAssignedTroopsLoweredDescription");
			manpowerLimitText = Gui.ColorizeText(manpowerLimitText + "[negativeImpactWhite]", Gui.ColorNegativeRed);
		}
		// Renders as "initial/limit", for example "13/15 [manPower]".
		ManpowerValueLabel.Text = string.Format("{0}/{1} [manPower]", initManpower.ToString(0, false), manpowerLimitText);
		// Reinforcements are the total minus the initial amount, floored at zero. Total 20 with
		// initial 13 gives 7, and a strategy bonus that lifts the initial amount above the total
		// gives 0.
		ReinforcementValueLabel.Text = string.Format("{0} [manPower]", Mathf.Clamp(totalManpower - initManpower, 0f, float.PositiveInfinity).ToString(0, false));
		// The icon is optional in the layout, so it is null-checked. It is hidden first and shown
		// again only when a ghost bonus exists.
		if (BonusFromGhostsIcon != null)
		{
			BonusFromGhostsIcon.Visible = false;
		}
		// The ghost limit is picked by side. It never changes manpowerLimit; it only adds a
		// tooltip line and shows the icon.
		float manpowerLimitFromGhosts = (base.IsAttacker ? base.GroundBattle.SpawnReport.AttackerManpowerLimitFromGhosts : base.GroundBattle.SpawnReport.DefenderManpowerLimitFromGhosts);
		if (manpowerLimitFromGhosts > 0f)
		{
			// Unlike the other numbers, this value uses default float formatting with no rounding.
			string ghostBonusDescription = Gui.Localize("%NotificationGroundBattleAssignedTroopsFromGhostsDescription", Gui.HighlightText(manpowerLimitFromGhosts.ToString()));
			ManpowerLine.AgeTooltip.Content = ManpowerLine.AgeTooltip.Content + "\n" + ghostBonusDescription;
			if (BonusFromGhostsIcon != null)
			{
				BonusFromGhostsIcon.Visible = true;
				BonusFromGhostsIcon.AgeTooltip.Content = ghostBonusDescription;
			}
		}
		RefreshDetails();
		// The icon tag and the tooltip key both depend only on whether this contender attacks.
		AttackerDefenserLabel.Text = (base.IsAttacker ? "[offensiveMilitaryPower]" : "[defensiveMilitaryPower]");
		AttackerDefenserLabel.AgeTransform.AgeTooltip.Content = (base.IsAttacker ? "%NotificationGroundBattleSetupAttackerDescription" : "%NotificationGroundBattleSetupDefenderDescription");
	}

	protected override void RefreshTroopCell(AgeTransform tableItem, GuiTroop guiTroop, int index)
	{
		// The row's maximum is its initial count plus any extra units it could receive. A row
		// whose maximum is not above zero is hidden.
		TroopCell component = tableItem.GetComponent<TroopCell>();
		if (component != null)
		{
			GroundBattleSpawnReport spawnReport = base.GroundBattle.SpawnReport;
			int opponentIndex = (guiTroop.IsAttacker ? 0 : 1);
			int troopType = (int)guiTroop.TroopType;
			// The initial count is indexed by row position, while the strategy extras below are
			// indexed by troop type.
			int initTroopCount = spawnReport.OpponentTroopTypeInitCounts[opponentIndex][index];
			int maxTroopCount = initTroopCount;
			// Troops not on the left get the best additional units the report can offer. Troops on
			// the left get only the selected play's extras, and nothing when no play is selected.
			// For example, initial 4 with 2 extras for this type gives a maximum of 6.
			if (!guiTroop.IsOnLeft)
			{
				maxTroopCount += spawnReport.GetBestAdditionalUnits(opponentIndex, troopType);
			}
			else if (!Cyrotor.StaticString.IsNullOrEmpty(base.SelectedPlayName))
			{
				int[] strategyAdditionalUnits;
				if (spawnReport.OpponentAdditionalInitCounts[opponentIndex].AdditionalUnitsByStrategies.TryGetValue(base.SelectedPlayName, out strategyAdditionalUnits))
				{
					maxTroopCount += strategyAdditionalUnits[troopType];
				}
			}
			if (maxTroopCount > 0)
			{
				component.AgeTransform.Visible = true;
				component.MaxTroopCount = maxTroopCount;
				// The cell receives the panel's IsOnLeft, not the troop's.
				component.Refresh(client, guiTroop, initTroopCount, maxTroopCount, TroopCell.TroopCountFormat.Setup, base.IsOnLeft);
			}
			else
			{
				component.AgeTransform.Visible = false;
			}
		}
	}

	/// <summary>
	/// Fills the health, damage and special labels, then sizes the table to its visible content.
	/// </summary>
	private void RefreshDetails()
	{
		int opponentIndex = (base.IsAttacker ? 0 : 1);
		if (base.Empire == Gui.PlayerEmpire)
		{
			GroundBattleSpawnReport spawnReport = base.GroundBattle.SpawnReport;
			// A play-specific multiplier replaces the base one rather than adding to it. Format
			// "p0" renders 1.25 as 125 percent, coloured green above the base, red below it and
			// left plain when equal.
			float baseHealthMultiplier = spawnReport.OpponentAdditionalMultipliers[base.EmpireOpponentIndex].BaseHealthMultiplier;
			float healthMultiplier;
			if (!spawnReport.OpponentAdditionalMultipliers[base.EmpireOpponentIndex].HealthMultiplierByStrategies.TryGetValue(base.SelectedPlayName, out healthMultiplier))
			{
				healthMultiplier = baseHealthMultiplier;
			}
			string healthMultiplierText = healthMultiplier.ToString("p0");
			if (healthMultiplier != baseHealthMultiplier)
			{
				healthMultiplierText = Gui.ColorizeText(healthMultiplierText, (healthMultiplier > baseHealthMultiplier) ? Gui.ColorPositiveGreen : Gui.ColorNegativeRed);
			}
			DetailsHealthMultiplierLabel.Text = Gui.Localize("%NotificationGroundBattleSetupHealthMultiplierTitle", healthMultiplierText);
			float baseDamageMultiplier = spawnReport.OpponentAdditionalMultipliers[base.EmpireOpponentIndex].BaseDamageMultiplier;
			float damageMultiplier;
			if (!spawnReport.OpponentAdditionalMultipliers[base.EmpireOpponentIndex].DamageMultiplierByStrategies.TryGetValue(base.SelectedPlayName, out damageMultiplier))
			{
				damageMultiplier = baseDamageMultiplier;
			}
			string damageMultiplierText = damageMultiplier.ToString("p0");
			if (damageMultiplier != baseDamageMultiplier)
			{
				damageMultiplierText = Gui.ColorizeText(damageMultiplierText, (damageMultiplier > baseDamageMultiplier) ? Gui.ColorPositiveGreen : Gui.ColorNegativeRed);
			}
			DetailsDamageMultiplierLabel.Text = Gui.Localize("%NotificationGroundBattleSetupDamageMultiplierTitle", damageMultiplierText);
			if (base.IsAttacker)
			{
				// The key set here is used below as the format template for the bombardment range.
				DetailsSpecialLabel.Text = "%NotificationGroundBattleSetupBombingDamageTitle";
				DetailsSpecialLabel.AgeTransform.AgeTooltip.Content = Gui.Localize("%NotificationGroundBattleSetupBombingDamageDescription");
			}
			else
			{
				DetailsSpecialLabel.Text = "%NotificationGroundBattleSetupDefenseDamageTitle";
				DetailsSpecialLabel.AgeTransform.AgeTooltip.Content = Gui.Localize("%NotificationGroundBattleSetupDefenseDamageDescription");
			}
			// These lookups use the side index, not EmpireOpponentIndex. A missing play leaves
			// both values at 0, which hides the label. Min 2 and max 5 produce "2 - 5" inside the
			// title.
			float maximumBombardment;
			spawnReport.OpponentAdditionalMultipliers[opponentIndex].MaximumBombardmentByStrategies.TryGetValue(base.SelectedPlayName, out maximumBombardment);
			float minimumBombardment;
			spawnReport.OpponentAdditionalMultipliers[opponentIndex].MinimumBombardmentByStrategies.TryGetValue(base.SelectedPlayName, out minimumBombardment);
			if (maximumBombardment > 0f)
			{
				DetailsSpecialLabel.Visible = true;
				string bombardmentRangeText = string.Format("{0} - {1}", minimumBombardment, maximumBombardment);
				DetailsSpecialLabel.Text = Gui.Localize(DetailsSpecialLabel.Text, bombardmentRangeText);
			}
			else
			{
				DetailsSpecialLabel.Visible = false;
			}
		}
		else
		{
			// For another empire only the bombardment possibility is shown, and the multipliers
			// stay hidden.
			DetailsHealthMultiplierLabel.Visible = false;
			DetailsDamageMultiplierLabel.Visible = false;
			DetailsSpecialLabel.Visible = true;
			if (base.GroundBattle.SpawnReport.CanHaveBombardment(opponentIndex))
			{
				DetailsSpecialLabel.Text = Gui.Localize("%NotificationGroundBattleSetupCanHaveBombardmentTitle");
			}
			else
			{
				DetailsSpecialLabel.Text = Gui.Localize("%NotificationGroundBattleSetupCannotHaveBombardmentTitle");
			}
		}
		// Strict visibility and auto-resize are on only for this arrange, so the height fits only
		// the visible children and later layouts leave it alone.
		DetailsContentTable.StrictVisibility = true;
		DetailsContentTable.AutoResizeHeight = true;
		DetailsContentTable.ArrangeChildren(false);
		DetailsContentTable.AutoResizeHeight = false;
		DetailsContentTable.StrictVisibility = false;
		// The fitted height, divided by the upscale factor, becomes value 1 of the Height
		// modifier. The expand animation therefore targets the current content height.
		if (DetailsContentTable.AgeFirstModifierSet.TryGetModifierItem("AgeTransform", "Height", out var modifier))
		{
			modifier.SetValue(1, DetailsContentTable.Height / AgeUtils.CurrentUpscaleFactor());
		}
		DetailsContentTable.ResetAllModifiers(!DetailsToggle.State, false, true);
	}

	/// <summary>
	/// Plays the table and toggle modifiers forwards when the toggle is on and backwards when it is
	/// off.
	/// </summary>
	private void OnToggleDetailsCb(GameObject obj = null)
	{
		if (DetailsToggle.State)
		{
			DetailsContentTable.StartAllModifiers(true, true);
			DetailsToggle.AgeTransform.StartAllModifiers(true, false);
		}
		else
		{
			DetailsContentTable.StartAllModifiers(false, true);
			DetailsToggle.AgeTransform.StartAllModifiers(false, false);
		}
	}
}
