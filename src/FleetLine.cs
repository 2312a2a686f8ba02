/*
 * Shows one fleet or hangar as a row of a fleet list: icon, name, command points, movement points,
 * a health gauge, action points and any honor actions aimed at it. Bind wraps the garrison in a
 * GuiGarrison, hooks the cursor service, sets tooltip anchors, highlight targets and a tutorial
 * key, then calls Refresh to fill the widgets. While bound, the garrison's composition, refresh
 * and descriptor events each call Refresh again, so the row follows simulation changes. Unbind
 * undoes each hookup and must pair with Bind. When GodGalaxyCursor.IsGuiInGodMode() is true, the
 * click callbacks post orders that change health, experience, action points or movement.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class FleetLine : GuiBehaviour
{
	public static readonly string ShipRolePrivateer = "ShipRolePrivateer";

	public static readonly string ShipRoleDefault = "ShipRoleDefault";

	public AgeTransform DetailsTable;

	public AgeControlToggle SelectionToggle;

	public AgePrimitiveImage SystemIcon;

	public AgePrimitiveLabel SystemNameLabel;

	public AgePrimitiveImage FleetIcon;

	public AgePrimitiveLabel FleetNameLabel;

	public AgePrimitiveImage HonorIcon;

	public AgeTransform CommandPointsGroup;

	public AgePrimitiveImage CommandPointsIcon;

	public AgePrimitiveLabel CommandPointsLabel;

	public AgeTransform EmptyMovementsGroup;

	public AgeTransform MovementPointsGroup;

	public AgePrimitiveLabel MovementPointsLabel;

	public AgePrimitiveImage MovementPointsIcon;

	public AgePrimitiveImage HealthGaugeIcon;

	public AgePrimitiveImage HealthGaugeImage;

	public AgePrimitiveImage ActionPointIcon;

	public AgeTooltip FleetTooltip;

	public AgeModifierSet BackgroundModifier;

	public AgeModifierSetTemplate SystemTemplate;

	public AgeModifierSetTemplate FleetTemplate;

	private const float FleetHeight = 26f;

	private const float SystemHeight = 22f;

	private GuiHighlightBaseTarget[] highlightTargets;

	private GameObject client;

	private GuiGarrison privateGuiGarrison;

	private string tutorialKey;

	/// <summary>
	/// The setter moves the three garrison event handlers from the old garrison to the new one, so
	/// a row never refreshes from a garrison it no longer shows. Assigning null, as Unbind does,
	/// only detaches.
	/// </summary>
	public GuiGarrison GuiGarrison
	{
		get
		{
			return this.privateGuiGarrison;
		}
		private set
		{
			if (this.privateGuiGarrison != null)
			{
				this.privateGuiGarrison.Garrison.CompositionChanged -= new EventHandler(this.Garrison_CompositionChanged);
				this.privateGuiGarrison.Garrison.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Garrison_Refreshed);
				this.privateGuiGarrison.Garrison.DescriptorCollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(this.Garrison_DescriptorCollectionChanged);
			}
			this.privateGuiGarrison = value;
			if (this.privateGuiGarrison != null)
			{
				this.privateGuiGarrison.Garrison.CompositionChanged += new EventHandler(this.Garrison_CompositionChanged);
				this.privateGuiGarrison.Garrison.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Garrison_Refreshed);
				this.privateGuiGarrison.Garrison.DescriptorCollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.Garrison_DescriptorCollectionChanged);
			}
		}
	}

	/// <summary>
	/// Each call adds a cursor handler that only Unbind removes, so Bind and Unbind are expected to
	/// alternate. wasInPreviousGarrison skips highlight setup when the row was already registered.
	/// </summary>
	public void Bind(Garrison garrison, GameObject client, bool wasInPreviousGarrison)
	{
		this.GuiGarrison = new GuiGarrison(garrison);
		this.client = client;
		ICursorService cursorService = Services.GetService<ICursorService>();
		cursorService.CursorChanged += new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
		// The movement and action point widgets only take input when the GUI is in god mode;
		// CursorService_CursorChanged keeps this current later.
		bool isGodMode = GodGalaxyCursor.IsGuiInGodMode();
		this.MovementPointsGroup.Enable = isGodMode;
		this.ActionPointIcon.AgeTransform.Enable = isGodMode;
		// Each icon tooltip is anchored to the client's AgeTransform rather than to the row.
		AgeTransform component = client.GetComponent<AgeTransform>();
		this.SystemIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.FleetIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.MovementPointsIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.CommandPointsIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.HealthGaugeIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.ActionPointIcon.AgeTransform.AgeTooltip.Anchor = component;
		this.FleetTooltip.Class = this.GuiGarrison.TooltipClass;
		this.FleetTooltip.Target = this.GuiGarrison;
		this.FleetTooltip.Context = this.GuiGarrison.DisplayedEmpire;
		if (!wasInPreviousGarrison)
		{
			// Highlight targets are fetched once and cached; an empty array stands in when none
			// are found.
			if (this.highlightTargets == null)
			{
				this.highlightTargets = base.GetComponents<GuiHighlightBaseTarget>();
				if (this.highlightTargets == null)
				{
					this.highlightTargets = new GuiHighlightBaseTarget[0];
				}
			}
			if (this.highlightTargets != null && this.highlightTargets.Length > 0)
			{
				// The first target is keyed by the garrison's localized name and the second by its
				// kind, "Hangar" or "AllFleets".
				this.highlightTargets[0].Specify(this.GuiGarrison.LocalizedName);
				if (this.highlightTargets.Length > 1)
				{
					this.highlightTargets[1].Specify((garrison is Hangar) ? "Hangar" : "AllFleets");
				}
			}
		}
		// The key is the client's name plus a suffix, e.g. a client named "Panel" gives
		// "Panel_FleetLineItem". It is only swapped when it changes, removing the old key before
		// adding the new one.
		string newTutorialKey;
		if (garrison is Hangar)
		{
			newTutorialKey = string.Format("{0}_HangarLineItem", client.name);
		}
		else
		{
			newTutorialKey = string.Format("{0}_FleetLineItem", client.name);
		}
		if (newTutorialKey != this.tutorialKey)
		{
			ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(tutorialManagementService);
			if (!string.IsNullOrEmpty(this.tutorialKey))
			{
				tutorialManagementService.RemoveKey(this.tutorialKey);
			}
			this.tutorialKey = newTutorialKey;
			if (!string.IsNullOrEmpty(this.tutorialKey))
			{
				tutorialManagementService.AddKey(this.tutorialKey);
			}
		}
		this.HonorIcon.Image = Gui.GetTexture(DepartmentOfTheTreasury.Resources.EmpireHonor, Gui.ImageSize.Small, null);
		this.HonorIcon.TintColor = Gui.GetColor(DepartmentOfTheTreasury.Resources.EmpireHonor, false);
		this.Refresh();
	}

	public void Unbind(bool wasInPreviousGarrison)
	{
		if (this.highlightTargets != null && !wasInPreviousGarrison)
		{
			for (int i = 0; i < this.highlightTargets.Length; i++)
			{
				this.highlightTargets[i].Unregister();
			}
		}
		ICursorService cursorService = Services.GetService<ICursorService>();
		cursorService.CursorChanged -= new EventHandler<CursorChangeEventArgs>(this.CursorService_CursorChanged);
		this.FleetTooltip.ReleaseData();
		this.GuiGarrison = null;
		this.client = null;
		if (!string.IsNullOrEmpty(this.tutorialKey))
		{
			ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
			Gui.AssertNotNull(tutorialManagementService);
			tutorialManagementService.RemoveKey(this.tutorialKey);
			this.tutorialKey = null;
		}
	}

	/// <summary>
	/// Counts only ships not already in this garrison and checks the total against 6. For example,
	/// 4 ships here plus 2 incoming gives 6, which is not below 6, so the result is false. Ships
	/// moving within the same garrison do not count toward the total.
	/// </summary>
	public bool CanAcceptAdditionnalShips(List<Ship> ships)
	{
		int incomingShipCount = 0;
		for (int i = 0; i < ships.Count; i++)
		{
			if (ships[i].Garrison != this.GuiGarrison.Garrison)
			{
				incomingShipCount++;
			}
		}
		return this.GuiGarrison.Garrison.Ships.Count + incomingShipCount < 6;
	}

	/// <summary>
	/// Returns early when nothing is bound or the garrison has no simulation object, so the event
	/// handlers may fire at any time.
	/// </summary>
	private void Refresh()
	{
		if (this.GuiGarrison == null || this.GuiGarrison.Garrison == null || this.GuiGarrison.Garrison.SimulationObject == null)
		{
			return;
		}
		bool isHangar = this.GuiGarrison.Garrison is Hangar;
		bool hasJuggernaut = false;
		// Any juggernaut ship makes the command points label show only the current value, as a
		// hangar does.
		for (int i = 0; i < this.GuiGarrison.Garrison.Ships.Count; i++)
		{
			if (this.GuiGarrison.Garrison.Ships[i].ShipDesign.Role.Name == ShipRoleDefinition.ShipRoleJuggernaut)
			{
				hasJuggernaut = true;
				break;
			}
		}
		this.BackgroundModifier.Template = (isHangar ? this.SystemTemplate : this.FleetTemplate);
		// The row is 26 units tall for a fleet and 22 for a hangar, both scaled by the current
		// upscale factor.
		base.AgeTransform.Height = ((!isHangar) ? (26f * AgeUtils.CurrentUpscaleFactor()) : (22f * AgeUtils.CurrentUpscaleFactor()));
		this.SystemIcon.Visible = isHangar;
		this.SystemNameLabel.Visible = isHangar;
		this.FleetIcon.Visible = !isHangar;
		this.FleetNameLabel.Visible = !isHangar;
		this.EmptyMovementsGroup.Visible = isHangar;
		this.MovementPointsGroup.Visible = !isHangar;
		this.CommandPointsIcon.AgeTransform.AgeTooltip.Content = ((!isHangar) ? "%FleetLineFleetCommandDescription" : "%FleetLineHangarCommandDescription");
		this.HealthGaugeIcon.AgeTransform.AgeTooltip.Content = ((!isHangar) ? "%FleetLineFleetHealthDescription" : "%FleetLineHangarHealthDescription");
		this.ActionPointIcon.Visible = !isHangar;
		if (this.FleetIcon.Visible)
		{
			// The privateer icon shows only when the displayed empire is the player's. Otherwise a
			// single ship shows its own role icon, and two or more ships show the default icon.
			if (this.GuiGarrison.Fleet != null && this.GuiGarrison.Fleet.IsPrivateering && this.GuiGarrison.DisplayedEmpire.Index == Gui.PlayerEmpire.Index)
			{
				this.FleetIcon.Image = Gui.GetTexture(FleetLine.ShipRolePrivateer, Gui.ImageSize.Small, null);
			}
			else if (this.GuiGarrison.Garrison.ShipsCount == 1)
			{
				this.FleetIcon.Image = Gui.GetTexture(new GuiShip(this.GuiGarrison.Garrison.Ships[0]).Role, Gui.ImageSize.Small, null);
			}
			else
			{
				this.FleetIcon.Image = Gui.GetTexture(ShipRoleDefault, Gui.ImageSize.Small, null);
			}
		}
		if (isHangar)
		{
			// Keeps the generic hangar title unless the hangar's game node can be found to supply
			// a localized name.
			this.SystemNameLabel.Text = "%HangarTitle";
			Hangar hangar = this.GuiGarrison.Garrison as Hangar;
			if (hangar != null)
			{
				GameNode gameNode = hangar.GetGameNode();
				if (gameNode != null)
				{
					this.SystemNameLabel.Text = gameNode.LocalizedName;
				}
			}
		}
		else
		{
			this.FleetNameLabel.Text = this.GuiGarrison.Title;
			this.MovementPointsLabel.Text = this.GuiGarrison.MovementPoints.ToString(0, false, false) + "/" + this.GuiGarrison.MaximumMovementPoints.ToString(0, false, false);
		}
		if (isHangar || hasJuggernaut)
		{
			this.CommandPointsLabel.Text = this.GuiGarrison.CommandPoints.ToString();
		}
		else
		{
			this.CommandPointsLabel.Text = this.GuiGarrison.CommandPoints.ToString(0, false, false) + "/" + this.GuiGarrison.MaximumCommandPoints.ToString(0, false, false);
		}
		// A maximum health of zero counts as full health. Otherwise the ratio is clamped to 0–100,
		// e.g. 30 of 120 gives 25.
		float healthPercent = (this.GuiGarrison.MaximumHealth > 0f) ? Mathf.Clamp(100f * this.GuiGarrison.Health / this.GuiGarrison.MaximumHealth, 0f, 100f) : 100f;
		// The gauge is cut from the top, so 25% health sets PercentTop to 75.
		this.HealthGaugeImage.AgeTransform.PercentTop = 100f - healthPercent;
		// Dividing by 101 keeps the index within 0–4. At 100% it gives floor(4.95) = 4, at 50%
		// floor(2.48) = 2, and at 0% it gives 0, selecting ColorLife0 to ColorLife4.
		int healthColorIndex = Mathf.FloorToInt(5f * healthPercent / 101f);
		this.HealthGaugeImage.TintColor = Gui.GetColor(new StaticString("ColorLife" + healthColorIndex), false);
		if (!isHangar)
		{
			float propertyValue = this.GuiGarrison.Garrison.GetPropertyValue(SimulationProperties.Garrison.ActionPointStock);
			// A stock below one dims the icon to 25% alpha and switches its tooltip.
			if (propertyValue < 1f)
			{
				this.ActionPointIcon.AgeTransform.Alpha = 0.25f;
				this.ActionPointIcon.AgeTransform.AgeTooltip.Content = "%FleetLineActionPointNoneDescription";
			}
			else
			{
				this.ActionPointIcon.AgeTransform.Alpha = 1f;
				this.ActionPointIcon.AgeTransform.AgeTooltip.Content = "%FleetLineActionPointAvailableDescription";
			}
		}
		// The honor icon and tooltip are reset first, so they only show while a matching honor
		// action exists.
		this.HonorIcon.Visible = false;
		this.FleetTooltip.Content = string.Empty;
		// Honor actions are only listed for the player's own fleets. They are taken from the
		// empire's DepartmentOfLabour and matched to this garrison by GUID.
		if (!isHangar && this.GuiGarrison.Empire.Index == Gui.PlayerEmpire.Index)
		{
			DepartmentOfLabour agency = this.GuiGarrison.Empire.GetAgency<DepartmentOfLabour>();
			HonorAction[] entityActionsByType = agency.GetEntityActionsByType<HonorAction>();
			List<string> list = new List<string>();
			for (int j = 0; j < entityActionsByType.Length; j++)
			{
				HonorAction honorAction = entityActionsByType[j];
				if (honorAction.TargetEntity != null && honorAction.TargetEntity.GUID == this.GuiGarrison.GUID)
				{
					list.Add(Gui.HighlightText(Gui.GetLocalizedTitle(honorAction.HonorActionDefinition.Name, false)));
				}
			}
			if (list.Count > 0)
			{
				this.HonorIcon.Visible = true;
				// Titles are joined with "\n- ", so titles A and B become "A\n- B" inside the
				// localized text.
				this.FleetTooltip.Content = Gui.Localize("%FleetLineActiveHonorActionsDescription", new object[]
				{
					string.Join("\n- ", list.ToArray())
				});
			}
		}
		// The name label ends just before the honor icon. When the icon is hidden, the label also
		// takes the icon's width and one spacing.
		float fleetNameWidth = this.HonorIcon.AgeTransform.X - this.FleetNameLabel.AgeTransform.X - this.DetailsTable.HorizontalSpacing;
		this.FleetNameLabel.AgeTransform.Width = ((!this.HonorIcon.Visible) ? (fleetNameWidth + this.HonorIcon.AgeTransform.Width + this.DetailsTable.HorizontalSpacing) : fleetNameWidth);
		this.DetailsTable.ArrangeChildren(false);
	}

	/// <summary>
	/// Always forwards the toggle to the client through SendMessage. The god-mode orders follow
	/// only when a garrison with ships is bound.
	/// </summary>
	private void OnToggleCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnToggleFleetLine", this);
		}
		if (GodGalaxyCursor.IsGuiInGodMode() && this.GuiGarrison.Garrison != null && this.GuiGarrison.Garrison.Ships != null)
		{
			// With Control held and health at or below 26%, the whole garrison is scrapped instead
			// of losing more health.
			if (Input.IsControlKeyDown() && this.GuiGarrison.Health / this.GuiGarrison.MaximumHealth <= 0.26f)
			{
				List<GameEntityGUID> list = new List<GameEntityGUID>();
				for (int i = 0; i < this.GuiGarrison.Garrison.Ships.Count; i++)
				{
					list.Add(this.GuiGarrison.Garrison.Ships[i].GUID);
				}
				OrderScrapShips order = new OrderScrapShips(this.GuiGarrison.Empire.Index, list.ToArray(), false, true, false);
				Gui.GetActivePlayerController().PostOrder(order);
			}
			else
			{
				// Health moves by a quarter of the maximum: up without Control, down with it. For
				// example, 0.5 becomes 0.75 or 0.25, and 0.9 becomes 1.15 and is capped to 1. Only
				// the upper bound is capped here.
				float newHealthRatio = this.GuiGarrison.Health / this.GuiGarrison.MaximumHealth + 0.25f * ((!Input.IsControlKeyDown()) ? 1 : (-1));
				if (newHealthRatio > 1f)
				{
					newHealthRatio = 1f;
				}
				OrderSetSimulationProperty orderSetSimulationProperty = new OrderSetSimulationProperty();
				orderSetSimulationProperty.Add(this.GuiGarrison.GUID, SimulationProperties.Ship.Health, newHealthRatio);
				Gui.GetActivePlayerController().PostOrder(orderSetSimulationProperty);
			}
		}
	}

	/// <summary>
	/// In god mode, posts an order that adds 100 experience to this fleet.
	/// </summary>
	private void OnMiddleToggleCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode() && this.GuiGarrison.Garrison != null && this.GuiGarrison.Garrison.Ships != null)
		{
			OrderAddExperienceToFleets order = new OrderAddExperienceToFleets(new GameEntityGUID[]
			{
				this.GuiGarrison.GUID
			}, 100f, true);
			Gui.GetActivePlayerController().PostOrder(order);
		}
	}

	private void OnActionPointCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode() && this.GuiGarrison.Garrison != null)
		{
			// Sets the action point stock to 1, or to 0 when Control is held, on every ship
			// including the hero.
			int value = (!Input.IsControlKeyDown()) ? 1 : 0;
			OrderSetSimulationProperty orderSetSimulationProperty = new OrderSetSimulationProperty();
			foreach (Ship ship in this.GuiGarrison.Garrison.ShipsIncludingHero)
			{
				orderSetSimulationProperty.Add(ship.GUID, SimulationProperties.Garrison.ActionPointStock, (float)value);
			}
			Gui.GetActivePlayerController().PostOrder(orderSetSimulationProperty);
		}
	}

	private void OnMovementPointsCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode() && this.GuiGarrison.Garrison != null && this.GuiGarrison.Garrison.Ships != null)
		{
			OrderSetSimulationProperty orderSetSimulationProperty = new OrderSetSimulationProperty();
			foreach (Ship ship in this.GuiGarrison.Garrison.ShipsIncludingHero)
			{
				// Shift raises maximum movement to 1000 and clears spent movement. Control spends
				// each ship's full maximum so none is left. With neither key, spent movement is
				// cleared to give full movement back.
				if (Input.IsShiftKeyDown())
				{
					orderSetSimulationProperty.Add(ship.GUID, SimulationProperties.Ship.MaximumMovement, 1000f);
					orderSetSimulationProperty.Add(ship.GUID, SimulationProperties.Ship.SpentMovement, 0f);
				}
				else if (Input.IsControlKeyDown())
				{
					float propertyValue = ship.GetPropertyValue(SimulationProperties.Ship.MaximumMovement);
					orderSetSimulationProperty.Add(ship.GUID, SimulationProperties.Ship.SpentMovement, propertyValue);
				}
				else
				{
					orderSetSimulationProperty.Add(ship.GUID, SimulationProperties.Ship.SpentMovement, 0f);
				}
			}
			Gui.GetActivePlayerController().PostOrder(orderSetSimulationProperty);
		}
	}

	private void Garrison_CompositionChanged(object sender, EventArgs e)
	{
		this.Refresh();
	}

	private void Garrison_Refreshed(object sender)
	{
		this.Refresh();
	}

	private void Garrison_DescriptorCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.Refresh();
	}

	/// <summary>
	/// Keeps the god-mode-only widgets enabled in step with the cursor, since Bind only sets them
	/// once.
	/// </summary>
	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		bool isGodMode = GodGalaxyCursor.IsGuiInGodMode();
		this.MovementPointsGroup.Enable = isGodMode;
		this.ActionPointIcon.AgeTransform.Enable = isGodMode;
	}
}
