/*
 * Follows an IGuiGarrisonsHandler's selection and, when exactly one fleet is selected, wraps its
 * assigned hero and hero ship in GUI objects and binds the hero ship item to them. Each selection
 * change rebuilds or clears this state and then raises OnHeroShipRefreshed, and IsHeroShipSelected
 * is mirrored onto the item's toggle.
 */
using System;
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// Shows the hero of the selected fleet and its hero ship, which the player can select alongside
/// the fleet's other ships.
/// </summary>
public class FleetHeroPanel : GuiPanel
{
	public ShipItem HeroShipItem;

	public event Action<ShipItem> OnHeroShipToggled;

	public event Action OnHeroShipRefreshed;

	public GuiHero GuiHero { get; private set; }

	public GuiShip HeroGuiShip { get; private set; }

	public GameObject Client { get; private set; }

	public bool IsHeroShipSelected { get; private set; }

	public bool HasHeroShip
	{
		get
		{
			return this.HeroGuiShip != null;
		}
	}

	public IGuiGarrisonsHandler GuiGarrisonsHandler
	{
		get
		{
			return this.guiGarrisonsHandler;
		}
		set
		{
			// Unsubscribing the old handler first means that replacing or clearing it leaves no
			// duplicate or stale subscription.
			if (this.guiGarrisonsHandler != null)
			{
				this.guiGarrisonsHandler.SelectedGarrisonsCollectionChanged -= this.GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged;
			}
			this.guiGarrisonsHandler = value;
			if (this.guiGarrisonsHandler != null)
			{
				this.guiGarrisonsHandler.SelectedGarrisonsCollectionChanged += this.GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged;
			}
		}
	}

	public void Load(GameObject client)
	{
		this.Client = client;
		this.Load();
	}

	public override void Unload()
	{
		this.GuiGarrisonsHandler = null;
		this.UnbindHero();
		this.Client = null;
		base.Unload();
	}

	/// <summary>
	/// Selecting does nothing when there is no hero ship.
	/// </summary>
	public void SelectHeroShip(bool select)
	{
		bool selected = select && this.HasHeroShip;
		// An unchanged state returns early, so repeated calls raise no OnHeroShipToggled.
		if (this.IsHeroShipSelected == selected)
		{
			return;
		}
		this.IsHeroShipSelected = selected;
		if (this.HeroShipItem != null && this.HeroShipItem.SelectionToggle != null)
		{
			this.HeroShipItem.SelectionToggle.State = selected;
		}
		if (this.OnHeroShipToggled != null)
		{
			this.OnHeroShipToggled(this.HeroShipItem);
		}
	}

	/// <summary>
	/// The hero shown is the one assigned to the only selected fleet; several or no selected
	/// fleets show no hero.
	/// </summary>
	private void GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		Hero hero = null;
		if (this.guiGarrisonsHandler != null && this.guiGarrisonsHandler.SelectedGarrisons.Count == 1)
		{
			Fleet fleet = this.guiGarrisonsHandler.SelectedGarrisons[0] as Fleet;
			if (fleet != null)
			{
				hero = fleet.AssignedHero;
			}
		}
		if (hero == null)
		{
			this.UnbindHero();
		}
		else if (this.GuiHero == null || this.GuiHero.Hero != hero)
		{
			// Reached only for a hero other than the one shown, so an unchanged hero keeps its
			// item binding and selection.
			this.UnbindHero();
			this.GuiHero = new GuiHero(hero);
			// A hero without a ship leaves HeroGuiShip null, so HasHeroShip is false and the item
			// stays unbound.
			this.HeroGuiShip = (hero.HeroShip != null) ? new GuiShip(hero.HeroShip) : null;
			if (this.HeroShipItem != null && this.HeroGuiShip != null)
			{
				this.HeroShipItem.Bind(this.HeroGuiShip, this.Client);
			}
		}
		// Raised after every selection change, even when the shown hero stayed the same.
		if (this.OnHeroShipRefreshed != null)
		{
			this.OnHeroShipRefreshed();
		}
	}

	private void UnbindHero()
	{
		// Deselecting first raises OnHeroShipToggled if the ship was selected, before the item is
		// unbound and the GUI objects are cleared.
		this.SelectHeroShip(false);
		if (this.HeroShipItem != null)
		{
			this.HeroShipItem.Unbind();
		}
		this.GuiHero = null;
		this.HeroGuiShip = null;
	}

	private IGuiGarrisonsHandler guiGarrisonsHandler;
}
