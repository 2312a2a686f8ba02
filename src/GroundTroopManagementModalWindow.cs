/*
 * Load builds one GroundTroopManagementLine per troop type from three parallel panel arrays and
 * hands the lines to a GroundTroopRepartiterManager; Unload undoes that wiring. Each showing
 * clears the picked upgrades, points the manager at the player's DepartmentOfDefense and rebinds
 * and resets every line. Upgrade picks from the lines are tracked in pickedUpgrades and mark the
 * window dirty for Refresh. On validation, the current weights are compared with the department's;
 * a manpower order with the three deltas is posted only if one of them differs, then one order per
 * picked upgrade, and the window hides.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The window where the player spreads the empire's manpower over the ground troop types and buys
/// their upgrades; its panels (GroundTroopRepartiter, GroundTroopUpgradeList) do the work. A line a
/// troop type, in the order of the types; the validate button posts the new shares and the upgrades
/// picked.
/// </summary>
public class GroundTroopManagementModalWindow : GuiModalWindow
{
	public GroundTroopRepartiter InfantryRepartiter;

	public GroundTroopRepartiter TankRepartiter;

	public GroundTroopRepartiter PlaneRepartiter;

	public GroundTroopDescription InfantryDescription;

	public GroundTroopDescription TankDescription;

	public GroundTroopDescription PlaneDescription;

	public GroundTroopUpgradeList InfantryUpgrades;

	public GroundTroopUpgradeList TankUpgrades;

	public GroundTroopUpgradeList PlaneUpgrades;

	private GroundTroopManagementLine[] lines;

	private GroundTroopRepartiterManager repartiterManager;

	private List<StaticString> pickedUpgrades = new List<StaticString>();

	protected override IEnumerator Load()
	{
		yield return base.Load();
		GroundTroopRepartiter[] repartiters = { this.InfantryRepartiter, this.TankRepartiter, this.PlaneRepartiter };
		GroundTroopDescription[] descriptions = { this.InfantryDescription, this.TankDescription, this.PlaneDescription };
		GroundTroopUpgradeList[] upgrades = { this.InfantryUpgrades, this.TankUpgrades, this.PlaneUpgrades };
		// The panel arrays hold three entries, so TroopTypeCount must not exceed three, and the
		// panels at index i must belong to the troop type of value i.
		this.lines = new GroundTroopManagementLine[GroundBattle.TroopTypeCount];
		for (int index = 0; index < this.lines.Length; index++)
		{
			this.lines[index] = new GroundTroopManagementLine((GroundBattleTroopType)index, repartiters[index], descriptions[index], upgrades[index]);
			this.lines[index].UpgradeSelectionChanged += this.Line_UpgradeSelectionChanged;
		}

		this.repartiterManager = new GroundTroopRepartiterManager(this.lines);
	}

	protected override void Unload()
	{
		this.repartiterManager.Clear();
		for (int index = 0; index < this.lines.Length; index++)
		{
			this.lines[index].UpgradeSelectionChanged -= this.Line_UpgradeSelectionChanged;
			this.lines[index].Clear();
		}

		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Picks from an earlier showing are dropped so that they are not posted again.
		this.pickedUpgrades.Clear();
		this.repartiterManager.DepartmentOfDefense = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
		this.repartiterManager.Reset();
		for (int index = 0; index < this.lines.Length; index++)
		{
			this.lines[index].BindEmpire(Gui.PlayerEmpire);
			this.lines[index].Reset();
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		// One fresh set, shared by all lines during this refresh pass.
		HashSet<StaticString> upgrades = new HashSet<StaticString>();
		for (int index = 0; index < this.lines.Length; index++)
		{
			this.lines[index].Refresh(upgrades);
		}
	}

	private void Line_UpgradeSelectionChanged(StaticString upgrade, bool picked)
	{
		// Removing first keeps each upgrade in the list at most once: a repeated pick moves it to
		// the end, and an unpick drops it.
		this.pickedUpgrades.Remove(upgrade);
		if (picked)
		{
			this.pickedUpgrades.Add(upgrade);
		}

		this.Dirty = true;
	}

	private void OnValidateCb(GameObject obj = null)
	{
		DepartmentOfDefense departmentOfDefense = this.repartiterManager.DepartmentOfDefense;
		float[] deltas = new float[GroundBattle.TroopTypeCount];
		bool changed = false;
		for (int index = 0; index < deltas.Length; index++)
		{
			GroundBattleTroopType troopType = (GroundBattleTroopType)index;
			// For example, a current weight of 0.5 against a stored 0.3 gives a delta of about 0.2
			// for that type.
			deltas[index] = this.repartiterManager.GetCurrentWeight(troopType) - departmentOfDefense.GetTroopWeight(troopType);
			// The comparison is exact, so any nonzero float difference counts as a change.
			changed |= deltas[index] != 0f;
		}

		PlayerController playerController = Gui.GetActivePlayerController();
		if (changed)
		{
			playerController.PostOrder(new OrderManageManpower(Gui.PlayerEmpire.Index, deltas[(int)GroundBattleTroopType.Infantry], deltas[(int)GroundBattleTroopType.Tank], deltas[(int)GroundBattleTroopType.Plane]));
		}

		for (int index = 0; index < this.pickedUpgrades.Count; index++)
		{
			// Upgrade orders follow the manpower order, one for each picked upgrade, in pick
			// order.
			playerController.PostOrder(new OrderManageManpower(Gui.PlayerEmpire.Index, this.pickedUpgrades[index]));
		}

		this.Hide(false);
	}
}
