/*
 * Lists the leader empire's garrisons for a pending battle, splitting them into main and
 * reinforcement garrisons, and lays out one reinforcement panel per reinforcement garrison plus a
 * citadel-protection label. Bind has to run before the panel is shown, because Refresh reads the
 * encounter group, the leader contender and the garrison lists that Bind fills. Refresh releases
 * the reinforcement panels it built earlier before it reserves and binds them again. Unbind clears
 * the lists and references but leaves MainGuiHero and the child panels as they are.
 */
#define ENABLE_DIAGNOSTICS

using Prophet;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleGroupSetupPanel : GuiPanel
{
	public Transform ReinforcementGarrisonPanelPrefab;

	public AgeTransform AllBattleGarrisonPanelsTable;

	public AgeControlScrollView AllBattleGarrisonPanelsScrollView;

	public AgePrimitiveLabel AvailableReinforcementTitle;

	public AgeTransform ReinforcementGarrisonPanelsTable;

	public AgeTransform ContentTable;

	public AgePrimitiveLabel ProtectedByCitadelLabel;

	protected NotificationBattleSetup notificationBattleSetup;

	protected List<GuiBattleGarrison> mainGuiBattleGarrisons = new List<GuiBattleGarrison>();

	protected List<GuiBattleGarrison> reinforcementGuiBattleGarrisons = new List<GuiBattleGarrison>();

	public EncounterGroup EncounterGroup
	{
		get;
		private set;
	}

	public EncounterContender LeaderContender
	{
		get;
		private set;
	}

	protected Empire OtherEmpire
	{
		get;
		set;
	}

	private GuiHero MainGuiHero
	{
		get;
		set;
	}

	public void Bind(EncounterGroup encounterGroup, Empire otherEmpire)
	{
		this.AllBattleGarrisonPanelsTable.StrictVisibility = true;
		// The notification is read from the battle setup window; the `as` cast leaves the field
		// null if that window holds another kind of notification.
		BattleSetupNotificationWindow window = ((IGuiService)Gui.GuiService).GetWindow<BattleSetupNotificationWindow>(true);
		this.notificationBattleSetup = (window.GuiNotification as NotificationBattleSetup);
		this.EncounterGroup = encounterGroup;
		this.LeaderContender = encounterGroup.Leader;
		this.OtherEmpire = otherEmpire;
		this.mainGuiBattleGarrisons.Clear();
		this.reinforcementGuiBattleGarrisons.Clear();
		// Only the contender setup whose ContenderIndex matches the leader's empire index is used,
		// so garrisons of other contenders in the group are not listed.
		for (int i = 0; i < this.EncounterGroup.Setup.ContenderSetups.Count; i++)
		{
			EncounterContenderSetup encounterContenderSetup = this.EncounterGroup.Setup.ContenderSetups[i];
			if (encounterContenderSetup.ContenderIndex == encounterGroup.Leader.Empire.Index)
			{
				for (int j = 0; j < encounterContenderSetup.GarrisonSetups.Count; j++)
				{
					// Each garrison setup is wrapped once, and its IsReinforcement flag alone
					// decides which of the two lists it joins.
					GuiBattleGarrison guiBattleGarrison = new GuiBattleGarrison(encounterContenderSetup.GarrisonSetups[j], encounterGroup.Status, true, false);
					if (guiBattleGarrison.IsReinforcement)
					{
						this.reinforcementGuiBattleGarrisons.Add(guiBattleGarrison);
					}
					else
					{
						this.mainGuiBattleGarrisons.Add(guiBattleGarrison);
					}
				}
			}
		}
		// Reset first so a hero from an earlier binding does not remain; the loop then keeps the
		// hero of the first main garrison that has one, and reinforcement garrisons are never
		// checked.
		this.MainGuiHero = null;
		for (int k = 0; k < this.mainGuiBattleGarrisons.Count; k++)
		{
			if (this.mainGuiBattleGarrisons[k].AssignedHero != null)
			{
				this.MainGuiHero = new GuiHero(this.mainGuiBattleGarrisons[k].AssignedHero);
				// Nothing follows the loop, so returning here only stops the search after the
				// first hero.
				return;
			}
		}
	}

	public void Unbind()
	{
		this.notificationBattleSetup = null;
		this.mainGuiBattleGarrisons.Clear();
		this.reinforcementGuiBattleGarrisons.Clear();
		this.OtherEmpire = null;
		this.LeaderContender = null;
		this.EncounterGroup = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The content is refreshed before the scroll view is reset, so the reset to the top works
		// on the new layout.
		this.RefreshNow();
		this.AllBattleGarrisonPanelsScrollView.ResetUp();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Existing panels are hidden and unbound first, so reused children do not keep garrisons
		// from the previous refresh.
		this.UnbindReinforcementGarrisonPanels();
		// The title and the table share one condition: with zero reinforcement garrisons both are
		// hidden and no children are reserved.
		this.AvailableReinforcementTitle.Visible = (this.reinforcementGuiBattleGarrisons.Count > 0);
		this.ReinforcementGarrisonPanelsTable.Visible = (this.reinforcementGuiBattleGarrisons.Count > 0);
		if (this.ReinforcementGarrisonPanelsTable.Visible)
		{
			this.ReinforcementGarrisonPanelsTable.ReserveChildren(this.reinforcementGuiBattleGarrisons.Count, this.ReinforcementGarrisonPanelPrefab, "ReinforcementGarrisonPanel");
			this.ReinforcementGarrisonPanelsTable.RefreshChildrenIList<GuiBattleGarrison>(this.reinforcementGuiBattleGarrisons, new AgeTransform.RefreshTableItem<GuiBattleGarrison>(this.BindReinforcementGarrisonPanel));
			this.ReinforcementGarrisonPanelsTable.ArrangeChildren(false);
		}
		// The label needs all of these: a citadel in the orbit, the orbit guarded by it, and the
		// citadel owned by the leader's empire. The null check comes first because the later
		// conditions dereference the citadel.
		this.ProtectedByCitadelLabel.Visible = (this.EncounterGroup.Encounter.Orbit.Citadel != null && this.EncounterGroup.Encounter.Orbit.IsGuardedByCitadel && this.EncounterGroup.Encounter.Orbit.CitadelEmpire.Index == this.LeaderContender.Empire.Index);
		if (this.ProtectedByCitadelLabel.Visible)
		{
			// The battery variant of the text is chosen only when the citadel can fire in space
			// battles.
			this.ProtectedByCitadelLabel.Text = ((!this.EncounterGroup.Encounter.Orbit.Citadel.CanFireInSpaceBattle) ? "%NotificationBattleSetupProtectedByCitadelTitle" : "%NotificationBattleSetupProtectedByCitadelWithBatteryTitle");
		}
		this.ContentTable.ArrangeChildren(false);
		this.AllBattleGarrisonPanelsTable.ArrangeChildren(false);
	}

	/// <summary>
	/// Row callback for the reinforcement table; rows without a ReinforcementGarrisonSetupPanel
	/// component are left unbound.
	/// </summary>
	protected virtual void BindReinforcementGarrisonPanel(AgeTransform tableItem, GuiBattleGarrison guiBattleGarrison, int index)
	{
		ReinforcementGarrisonSetupPanel component = tableItem.GetComponent<ReinforcementGarrisonSetupPanel>();
		if (component != null)
		{
			component.ShowHeroShip = true;
			component.Bind(guiBattleGarrison, base.gameObject, this.OtherEmpire, false);
			component.Show(true);
		}
	}

	private void UnbindReinforcementGarrisonPanels()
	{
		foreach (BattleGarrisonPanel battleGarrisonPanel in this.ReinforcementGarrisonPanelsTable.GetChildren<BattleGarrisonPanel>(true))
		{
			battleGarrisonPanel.Hide(true);
			battleGarrisonPanel.Unbind();
		}
	}

	private void OnReinforcementGarrisonPanelExpanded(ReinforcementGarrisonSetupPanel reinforcementGarrisonPanel)
	{
		// After a panel expands, the inner table is arranged again, then the outer one, and the
		// scroll view recomputes its position so the new height is included.
		this.ReinforcementGarrisonPanelsTable.ArrangeChildren(false);
		this.AllBattleGarrisonPanelsTable.ArrangeChildren(false);
		this.AllBattleGarrisonPanelsScrollView.OnPositionRecomputed();
	}
}
