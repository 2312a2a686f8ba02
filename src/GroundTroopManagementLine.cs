/*
 * Groups the repartiter, description and upgrade list for one troop type into a single line. The
 * constructor binds all three to that type and relays the upgrade list's selection changes through
 * this line's own UpgradeSelectionChanged event. BindEmpire, Refresh and Reset pass calls on to
 * the parts. Clear unsubscribes and drops the parts, so none of the other methods may be called
 * after it.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GroundTroopManagementLine
{
	public event Action<StaticString, bool> UpgradeSelectionChanged;

	public GroundBattleTroopType TroopType { get; private set; }

	public GroundTroopRepartiter Repartiter { get; private set; }

	public GroundTroopUpgradeList Upgrades { get; private set; }

	public GroundTroopManagementLine(GroundBattleTroopType troopType, GroundTroopRepartiter repartiter, GroundTroopDescription description, GroundTroopUpgradeList upgrades)
	{
		this.TroopType = troopType;
		this.Repartiter = repartiter;
		this.description = description;
		this.Upgrades = upgrades;
		this.Repartiter.Bind(troopType);
		this.description.Bind(troopType);
		this.Upgrades.Bind(troopType);
		this.Upgrades.UpgradeSelectionChanged += new Action<StaticString, bool>(this.Upgrades_OnUpgradeSelectionChangedCb);
	}

	public void Clear()
	{
		// Removal works because a new delegate for the same instance and method compares equal to
		// the one that was added.
		this.Upgrades.UpgradeSelectionChanged -= new Action<StaticString, bool>(this.Upgrades_OnUpgradeSelectionChangedCb);
		this.Repartiter = null;
		this.description = null;
		this.Upgrades = null;
	}

	public void BindEmpire(Empire empire)
	{
		this.Upgrades.BindEmpire(empire);
	}

	public void Refresh(HashSet<StaticString> upgrades)
	{
		this.Upgrades.RefreshUpgrades(upgrades);
	}

	/// <summary>
	/// Does nothing without a player empire. For a locked troop type, both hint buttons are shown
	/// and each gets a tooltip with the same failure text; for an unlocked type, they are hidden.
	/// </summary>
	public void Reset()
	{
		if (Gui.PlayerEmpire != null)
		{
			DepartmentOfDefense agency = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
			bool hasUnlockedTroopType = agency.HasUnlockedTroopType(this.TroopType, this.failureInfos);
			if (!hasUnlockedTroopType)
			{
				this.Repartiter.HintButton.Visible = true;
				this.Repartiter.HintButton.Enable = true;
				this.description.HintButton.Visible = true;
				this.description.HintButton.Enable = true;
				this.Repartiter.HintButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(GroundTroopUpgrade.LockedTroopTypePrereq, this.failureInfos, Gui.Rounding.None);
				this.description.HintButton.AgeTransform.AgeTooltip.Content = this.Repartiter.HintButton.AgeTransform.AgeTooltip.Content;
				Gui.FormatButtonHint(this.Repartiter.HintButton.AgeTransform, this.failureInfos, true, null);
				Gui.FormatButtonHint(this.description.HintButton.AgeTransform, this.failureInfos, true, null);
			}
			else
			{
				this.Repartiter.HintButton.Visible = false;
				this.description.HintButton.Visible = false;
			}
			this.description.RefreshValues();
			this.Upgrades.Reset();
		}
	}

	private void Upgrades_OnUpgradeSelectionChangedCb(StaticString upgrade, bool picked)
	{
		// The relay fires only when something listens.
		if (this.UpgradeSelectionChanged != null)
		{
			this.UpgradeSelectionChanged(upgrade, picked);
		}
	}

	private GroundTroopDescription description;

	private List<FailureInfo> failureInfos = new List<FailureInfo>();
}
