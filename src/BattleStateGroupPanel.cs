/*
 * Shows a battle group's three flotillas as rows of ship icons grouped by ship size and keeps them
 * current during a space battle: ship damage and status, the free camera's target, the morale
 * bonus and citadel salvos. The GalaxyEncounter and EncounterGroup setters move the camera-target
 * and group-refreshed subscriptions. OnBeginShow builds the ship items, registers each by ship
 * GUID in shipItemsByGUID, and subscribes to scan-view switches and citadel salvos. OnEndHide
 * releases the items and unsubscribes the citadels. OnBeginShow needs both EncounterGroup and
 * GalaxyEncounter to be set, and the per-ship handlers ignore ships that have no registered item.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleStateGroupPanel : GuiPanel
{
	/// <summary>
	/// Orders ships by ascending ShipSize, so ships of equal size end up next to each other, which
	/// the grouping in SetupFlotillaItem relies on.
	/// </summary>
	public class ShipComparer : IComparer<EncounterShip>
	{
		public int Compare(EncounterShip x, EncounterShip y)
		{
			return x.ShipSize.CompareTo(y.ShipSize);
		}
	}

	/// <summary>
	/// Load asserts that exactly this many flotilla items exist, and OnBeginShow indexes
	/// FlotillaItems and EncounterGroup.Flotillas for this many entries.
	/// </summary>
	public const int FlotillasCount = 3;

	public static readonly StaticString SpaceBattleMoraleBonusName = new StaticString("SpaceBattleMoraleBonus");

	public static readonly StaticString MoraleBonusDescriptorName = new StaticString("MoraleBonusDescriptor");

	public Transform ShipItemsTablePrefab;

	public Transform ShipItemPrefab;

	public AgeTransform[] FlotillaItems;

	public GuiPanel MoraleBonusPanel;

	public AgePrimitiveLabel MoraleBonusLabel;

	public AgeTooltip MoraleBonusTooltip;

	public GuiPanel CitadelPanel;

	public AgeTransform CitadelIcon;

	public AgeTransform TooltipAnchor;

	/// <summary>
	/// Width of the first flotilla item captured at Load and rescaled by OnApplyHighDefinition; the
	/// panel is never made narrower than this.
	/// </summary>
	private float minimumWidth;

	/// <summary>
	/// The last morale bonus shown; OnEndShow sets it to zero so that any nonzero bonus is
	/// displayed again.
	/// </summary>
	private float previousMoralBonus;

	private GalaxyEncounter privateGalaxyEncounter;

	private EncounterGroup privateEncounterGroup;

	/// <summary>
	/// Filled by SetupShipItem and emptied in OnEndHide; Dictionary.Add throws if the same ship
	/// GUID is registered twice before it is emptied.
	/// </summary>
	private Dictionary<GameEntityGUID, BattleStateShipItem> shipItemsByGUID = new Dictionary<GameEntityGUID, BattleStateShipItem>();

	private BattleStateGroupPanel.ShipComparer shipComparer = new BattleStateGroupPanel.ShipComparer();

	private List<GalaxyEncounterCitadel> galaxyEncounterCitadels = new List<GalaxyEncounterCitadel>();

	public GalaxyEncounter GalaxyEncounter
	{
		get
		{
			return this.privateGalaxyEncounter;
		}
		set
		{
			// Leaving the old encounter unsubscribes from its camera and clears Encounter. The
			// controller is cast to the free-camera type, and the cast throws for any other
			// controller type.
			if (this.privateGalaxyEncounter != null)
			{
				((EncounterCameraFPSController_FreeCamera)this.privateGalaxyEncounter.CameraFPSController).TargetSet -= this.EncounterCameraFPSController_TargetSet;
				this.Encounter = null;
			}
			this.privateGalaxyEncounter = value;
			if (this.privateGalaxyEncounter != null)
			{
				((EncounterCameraFPSController_FreeCamera)this.privateGalaxyEncounter.CameraFPSController).TargetSet += this.EncounterCameraFPSController_TargetSet;
				this.Encounter = this.privateGalaxyEncounter.Encounter;
			}
			else
			{
				// Clearing the encounter hides the panel.
				this.Hide(true);
			}
		}
	}

	public EncounterGroup EncounterGroup
	{
		get
		{
			return this.privateEncounterGroup;
		}
		set
		{
			// Moves the Refreshed subscription from the old group to the new one so only the
			// current group triggers morale updates.
			if (this.privateEncounterGroup != null)
			{
				this.privateEncounterGroup.Refreshed -= this.EncounterGroup_Refreshed;
			}
			this.privateEncounterGroup = value;
			if (this.privateEncounterGroup != null)
			{
				this.privateEncounterGroup.Refreshed += this.EncounterGroup_Refreshed;
			}
		}
	}

	private Encounter Encounter
	{
		get;
		set;
	}

	public void OnFlotillaStatusChanged(EncounterFlotilla encounterFlotilla)
	{
		if (encounterFlotilla.Status == EncounterEntityStatus.Destroyed)
		{
			// The flotilla's Index selects its item, so it must lie between 0 and 2.
			this.FlotillaItems[encounterFlotilla.Index].StartAllModifiers(true, false);
		}
	}

	public void OnShipDamaged(EncounterShip encounterShip, float damage)
	{
		BattleStateShipItem battleStateShipItem;
		if (this.shipItemsByGUID.TryGetValue(encounterShip.Ship.GUID, out battleStateShipItem))
		{
			battleStateShipItem.Refresh();
			// After a refresh the tooltip is anchored to this panel's own transform, replacing the
			// TooltipAnchor assigned in SetupShipItem.
			battleStateShipItem.AgeTransform.AgeTooltip.Anchor = base.AgeTransform;
		}
	}

	public void OnShipStatusChanged(EncounterShip encounterShip)
	{
		BattleStateShipItem battleStateShipItem;
		if (this.shipItemsByGUID.TryGetValue(encounterShip.Ship.GUID, out battleStateShipItem))
		{
			battleStateShipItem.Refresh();
			if (encounterShip.Status == EncounterEntityStatus.Destroyed)
			{
				battleStateShipItem.StartDestroyAnimation();
			}
		}
	}

	public override void Load()
	{
		base.Load();
		// The panel layout expects exactly three flotilla items, one per flotilla.
		Gui.Assert(this.FlotillaItems.Length == 3, null);
		this.minimumWidth = this.FlotillaItems[0].Width;
		this.MoraleBonusTooltip.Target = new GuiDescriptorEffect(BattleStateGroupPanel.SpaceBattleMoraleBonusName, BattleStateGroupPanel.MoraleBonusDescriptorName, "ClassGroup");
	}

	public override void Unload()
	{
		this.MoraleBonusTooltip.ReleaseData();
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The width starts at the minimum and each flotilla can only raise it. For example, a
		// minimum of 200 and flotilla widths of 180, 260 and 240 give 260.
		float maxWidth = this.minimumWidth;
		for (int i = 0; i < 3; i++)
		{
			this.SetupFlotillaItem(this.FlotillaItems[i], this.EncounterGroup.Flotillas[i], ref maxWidth);
		}
		base.AgeTransform.Width = maxWidth;
		this.MoraleBonusTooltip.Context = this.privateEncounterGroup.SimulationObject;
		// Both side panels start hidden; OnEndShow shows them again if the bonus or a firing
		// citadel calls for it.
		this.MoraleBonusPanel.Hide(true);
		this.CitadelPanel.Hide(true);
		// Unsubscribed again in OnBeginHide.
		Gui.GuiGameWindowService.ScanViewSwitched += this.GuiGameWindowService_ScanViewSwitched;
		this.CitadelIcon.ResetAllModifiers(false, false, false);
		// The list is rebuilt on every show. A citadel is kept and subscribed to only if its GUID
		// resolves in the galaxy encounter to a GalaxyEncounterCitadel; other entries are skipped.
		this.galaxyEncounterCitadels.Clear();
		for (int i = 0; i < this.EncounterGroup.Citadels.Count; i++)
		{
			IGalaxyEncounterEntity galaxyEncounterEntity = null;
			if (this.GalaxyEncounter.TryGetValue(this.EncounterGroup.Citadels[i].CitadelEncounterGUID, out galaxyEncounterEntity) && galaxyEncounterEntity is GalaxyEncounterCitadel)
			{
				GalaxyEncounterCitadel galaxyEncounterCitadel = (GalaxyEncounterCitadel)galaxyEncounterEntity;
				this.galaxyEncounterCitadels.Add(galaxyEncounterCitadel);
				galaxyEncounterCitadel.SalvoLaunched += this.GalaxyEncounterCitadel_SalvoLaunched;
			}
		}
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		this.previousMoralBonus = 0f;
		this.RefreshCitadelPanel();
		this.RefreshMoralBonus();
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		Gui.GuiGameWindowService.ScanViewSwitched -= this.GuiGameWindowService_ScanViewSwitched;
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Every ship item is released and the lookup emptied so the next show builds fresh items;
		// citadel handlers are removed, but the list itself is cleared at the next show.
		foreach (KeyValuePair<GameEntityGUID, BattleStateShipItem> current in this.shipItemsByGUID)
		{
			current.Value.Release();
		}
		this.shipItemsByGUID.Clear();
		for (int i = 0; i < this.galaxyEncounterCitadels.Count; i++)
		{
			this.galaxyEncounterCitadels[i].SalvoLaunched -= this.GalaxyEncounterCitadel_SalvoLaunched;
		}
	}

	private void SetupFlotillaItem(AgeTransform flotillaItem, EncounterFlotilla encounterFlotilla, ref float maxChildWidth)
	{
		// Detaching both sides and enabling auto-resize lets the item take the width of its
		// content so it can be measured; the attachments are restored at the end.
		flotillaItem.AttachLeft = false;
		flotillaItem.AttachRight = false;
		flotillaItem.AutoResizeWidth = true;
		flotillaItem.ResetAllModifiers(true, false, true);
		// The ships are copied so that sorting does not reorder the flotilla's own collection.
		List<EncounterShip> ships = new List<EncounterShip>(encounterFlotilla.Ships);
		ships.Sort(this.shipComparer);
		List<List<GuiBattleShip>> shipGroups = new List<List<GuiBattleShip>>();
		StaticString size = StaticString.Empty;
		for (int i = 0; i < ships.Count; i++)
		{
			GuiBattleShip guiBattleShip = new GuiBattleShip(ships[i], EncounterEntityStatus.Alive, true, false);
			// A new group starts whenever the size changes. For example, sorted sizes A, A, B give
			// the groups [A, A] and [B]. The first ship starts a group unless its size equals
			// StaticString.Empty.
			if (guiBattleShip.Size != size)
			{
				size = guiBattleShip.Size;
				List<GuiBattleShip> item = new List<GuiBattleShip>();
				shipGroups.Add(item);
			}
			// Ships without ShipData are left out, but their group is still created, so a group
			// can end up empty.
			if (guiBattleShip != null && guiBattleShip.ShipData != null)
			{
				shipGroups[shipGroups.Count - 1].Add(guiBattleShip);
			}
		}
		flotillaItem.ReserveChildren(shipGroups.Count, this.ShipItemsTablePrefab, "Item");
		flotillaItem.RefreshChildrenIList<List<GuiBattleShip>>(shipGroups, new AgeTransform.RefreshTableItem<List<GuiBattleShip>>(this.SetupShipItemsTable));
		flotillaItem.ArrangeChildren(false);
		// Reports the widest flotilla back to OnBeginShow through the ref parameter.
		maxChildWidth = Mathf.Max(flotillaItem.Width, maxChildWidth);
		flotillaItem.AutoResizeWidth = false;
		flotillaItem.AttachLeft = true;
		flotillaItem.AttachRight = true;
	}

	private void SetupShipItemsTable(AgeTransform tableItem, List<GuiBattleShip> battleShips, int index)
	{
		// Each size row takes the second order value of its flotilla item.
		tableItem.SecondOrder = tableItem.Parent.SecondOrder;
		tableItem.ReserveChildren(battleShips.Count, this.ShipItemPrefab, "Item");
		tableItem.RefreshChildrenIList<GuiBattleShip>(battleShips, new AgeTransform.RefreshTableItem<GuiBattleShip>(this.SetupShipItem));
		tableItem.ArrangeChildren(false);
	}

	private void SetupShipItem(AgeTransform tableItem, GuiBattleShip guiBattleShip, int index)
	{
		BattleStateShipItem component = tableItem.GetComponent<BattleStateShipItem>();
		if (component != null)
		{
			if (guiBattleShip != null && guiBattleShip.ShipData != null)
			{
				component.Setup(guiBattleShip);
				component.Tooltip.Anchor = this.TooltipAnchor;
				// The tooltip opens to the left when the anchor is attached on the left and to the
				// right otherwise.
				component.Tooltip.AnchorMode = ((!this.TooltipAnchor.AttachLeft) ? AgeTooltipAnchorMode.Right : AgeTooltipAnchorMode.Left);
				this.shipItemsByGUID.Add(guiBattleShip.ShipData.ShipGUID, component);
			}
			else
			{
				// A row without ship data releases its item and hides it, so no stale ship stays
				// visible.
				component.Release();
				component.AgeTransform.Visible = false;
			}
		}
	}

	private void RefreshMoralBonus()
	{
		float propertyValue = this.EncounterGroup.GetPropertyValue(SimulationProperties.EncounterGroup.MoraleBonus);
		// Only a changed value is processed. When every opposing flotilla is destroyed it returns
		// without recording the value, so later refreshes test the same change again.
		if (this.previousMoralBonus != propertyValue)
		{
			if (this.AreOpponentFlotillasDestroyed())
			{
				return;
			}
			this.previousMoralBonus = propertyValue;
			if (propertyValue > 0f)
			{
				this.MoraleBonusLabel.Text = "[happiness]";
				// A bonus of exactly 1 shows only the icon; for example, 1.5 adds a second line
				// reading "x1.5".
				if (propertyValue != 1f)
				{
					AgePrimitiveLabel label = this.MoraleBonusLabel;
					label.Text = label.Text + "\nx" + propertyValue.ToString(1, false, false);
				}
				// Hidden at once and then shown, so the show runs again even when the panel was
				// already visible.
				this.MoraleBonusPanel.Hide(true);
				this.MoraleBonusPanel.Show();
			}
			else
			{
				this.MoraleBonusPanel.Hide();
			}
		}
	}

	private void RefreshCitadelPanel()
	{
		bool canFire = false;
		// The panel is shown if at least one of the group's citadels can fire in space battles.
		for (int i = 0; i < this.EncounterGroup.Citadels.Count; i++)
		{
			if (this.EncounterGroup.Citadels[i].Citadel.CanFireInSpaceBattle)
			{
				canFire = true;
				break;
			}
		}
		if (canFire)
		{
			if (!this.CitadelPanel.Shown)
			{
				this.CitadelPanel.Show();
			}
		}
		else if (this.CitadelPanel.Shown)
		{
			this.CitadelPanel.Hide();
		}
	}

	private bool AreOpponentFlotillasDestroyed()
	{
		// Only two groups are considered: group 0 is opposed by group 1, and any other index by
		// group 0.
		EncounterGroup encounterGroup = (this.EncounterGroup.Index == 0) ? this.GalaxyEncounter.Groups[1].EncounterGroup : this.GalaxyEncounter.Groups[0].EncounterGroup;
		for (int i = 0; i < encounterGroup.Flotillas.Length; i++)
		{
			if (encounterGroup.Flotillas[i].Status == EncounterEntityStatus.Alive)
			{
				return false;
			}
		}
		// Also true when the opponent has no flotillas at all.
		return true;
	}

	private void OnApplyHighDefinition(float scale)
	{
		// For example, 200 at scale 1.5 becomes 300.
		this.minimumWidth = Mathf.Round(this.minimumWidth * scale);
	}

	private void EncounterGroup_Refreshed(object sender)
	{
		this.RefreshMoralBonus();
	}

	private void GuiGameWindowService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
	{
		foreach (KeyValuePair<GameEntityGUID, BattleStateShipItem> current in this.shipItemsByGUID)
		{
			current.Value.Refresh();
		}
	}

	private void EncounterCameraFPSController_TargetSet(object sender, EncounterFreeCameraTargetSetEventArgs e)
	{
		GalaxyEncounterShip galaxyEncounterShip = e.CameraTarget as GalaxyEncounterShip;
		// A target that is not a ship uses GameEntityGUID.Zero. Each item's toggle is then set
		// from whether its ship GUID equals the target's.
		GameEntityGUID other = (galaxyEncounterShip != null) ? galaxyEncounterShip.EncounterShip.Ship.GUID : GameEntityGUID.Zero;
		foreach (KeyValuePair<GameEntityGUID, BattleStateShipItem> current in this.shipItemsByGUID)
		{
			current.Value.SelectionToggle.State = (current.Value.GuiBattleShip.GUID == other);
		}
	}

	private void GalaxyEncounterCitadel_SalvoLaunched(object sender, EventArgs e)
	{
		// Plays the citadel icon's modifiers each time any subscribed citadel fires a salvo.
		this.CitadelIcon.StartAllModifiers(true, false);
	}
}
