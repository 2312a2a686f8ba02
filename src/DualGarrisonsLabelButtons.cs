/*
 * Splits a list of garrisons into the local player's side and everyone else and drives one button
 * per side. Bind clears any earlier binding, sorts and counts the ships, then binds and shows only
 * the buttons whose side has ships, and re-lays them out. Both side lists are kept between calls;
 * Unbind empties them. A click hands the matching side's list to OnClick subscribers.
 */
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DualGarrisonsLabelButtons : GuiBehaviour
{
	/// <summary>
	/// Receives the live friendly or hostile list itself, not a copy, so a later Bind or Unbind
	/// changes what a held reference sees.
	/// </summary>
	public event Action<List<Garrison>> OnClick;

	/// <summary>
	/// Returns true only when at least one side counts a ship. Example: a player fleet of 3 ships
	/// plus an enemy hangar of 0 gives friendly 3 and hostile 0, so only the friendly button shows
	/// and the result is true.
	/// </summary>
	public virtual bool Bind(List<Garrison> garrisons)
	{
		// Earlier contents must go first, because the loop below appends to the same lists.
		if (this.friendlyGarrisons.Count > 0 || this.hostileGarrisons.Count > 0)
		{
			this.Unbind();
		}
		this.FriendlyGarrisonsButton.AgeTransform.Visible = false;
		this.HostileGarrisonsButton.AgeTransform.Visible = false;
		this.HostileGarrisonsButton.MixedColor = Gui.GetColor("FleetChevronEnemy", false);
		if (garrisons != null)
		{
			int friendlyShipCount = 0;
			int hostileShipCount = 0;
			for (int i = 0; i < garrisons.Count; i++)
			{
				Garrison garrison = garrisons[i];
				if (garrison != null)
				{
					// A garrison counts as friendly if either its real or its displayed empire is
					// the player's.
					if (garrison.Empire == Gui.PlayerEmpire || garrison.DisplayedEmpire == Gui.PlayerEmpire)
					{
						Fleet friendlyFleet = garrison as Fleet;
						// Automated fleets are left out on both sides; garrisons that are not
						// fleets always pass this test.
						if (friendlyFleet == null || !friendlyFleet.IsAutomated)
						{
							this.friendlyGarrisons.Add(garrison);
							// Hangars add ShipsCount, other garrisons add the count that includes
							// the hero.
							friendlyShipCount += ((garrison is Hangar) ? garrison.ShipsCount : garrison.ShipsIncludingHeroCount);
						}
					}
					else
					{
						Fleet hostileFleet = garrison as Fleet;
						bool isVisibleEnough = true;
						// Hostile fleets below this visibility level for the player are skipped.
						if (hostileFleet != null && (int)hostileFleet.Visibility[Gui.PlayerEmpire as MajorEmpire] < 2)
						{
							isVisibleEnough = false;
						}
						if (hostileFleet == null || !hostileFleet.IsAutomated)
						{
							if (isVisibleEnough)
							{
								this.hostileGarrisons.Add(garrison);
								hostileShipCount += ((garrison is Hangar) ? garrison.ShipsCount : garrison.ShipsIncludingHeroCount);
							}
						}
					}
				}
				else
				{
					Gui.LogWarning("[GarrisonsLabel] Binding DualGarrisonsLabelButtons with a garrison list containing a null garrison.");
				}
			}
			if (friendlyShipCount > 0 || hostileShipCount > 0)
			{
				if (friendlyShipCount > 0)
				{
					this.FriendlyGarrisonsButton.Bind(this.friendlyGarrisons);
					this.FriendlyGarrisonsButton.AgeTransform.Visible = true;
				}
				if (hostileShipCount > 0)
				{
					this.HostileGarrisonsButton.Bind(this.hostileGarrisons);
					this.HostileGarrisonsButton.AgeTransform.Visible = true;
				}
				this.ArrangeButtons();
				return true;
			}
			// Garrisons were sorted but no side holds a ship, so the lists are cleared again.
			this.Unbind();
		}
		else
		{
			Gui.LogWarning("[GarrisonsLabel] Binding DualGarrisonsLabelButtons with a null garrison list.");
		}
		return false;
	}

	public void Unbind()
	{
		this.FriendlyGarrisonsButton.AgeTransform.Visible = false;
		this.HostileGarrisonsButton.AgeTransform.Visible = false;
		this.FriendlyGarrisonsButton.Unbind();
		this.HostileGarrisonsButton.Unbind();
		this.friendlyGarrisons.Clear();
		this.hostileGarrisons.Clear();
	}

	public void Refresh()
	{
		this.FriendlyGarrisonsButton.Refresh();
		this.HostileGarrisonsButton.Refresh();
	}

	public void SetupTooltip(AgeTooltip tooltip)
	{
		// The tooltip is delegated only when exactly one button is visible; with both visible, or
		// none, it is left untouched.
		bool isFriendlyVisible = this.FriendlyGarrisonsButton.AgeTransform.Visible;
		bool isHostileVisible = this.HostileGarrisonsButton.AgeTransform.Visible;
		if (isFriendlyVisible || isHostileVisible)
		{
			if (isFriendlyVisible && isHostileVisible)
			{
				return;
			}
			if (isFriendlyVisible)
			{
				this.FriendlyGarrisonsButton.SetupTooltip(tooltip);
				return;
			}
			if (isHostileVisible)
			{
				this.HostileGarrisonsButton.SetupTooltip(tooltip);
				return;
			}
		}
	}

	private void ArrangeButtons()
	{
		// IsTable is switched on only for this layout pass and then off again.
		this.ButtonsTable.IsTable = true;
		this.ButtonsTable.ArrangeChildren(false);
		this.ButtonsTable.CenterOnParentHorizontally();
		this.ButtonsTable.IsTable = false;
	}

	private void OnFriendlyClickCb(GameObject obj = null)
	{
		if (this.friendlyGarrisons.Count > 0 && this.OnClick != null)
		{
			this.OnClick(this.friendlyGarrisons);
		}
	}

	private void OnHostileClickCb(GameObject obj = null)
	{
		if (this.hostileGarrisons.Count > 0 && this.OnClick != null)
		{
			this.OnClick(this.hostileGarrisons);
		}
	}

	public AgeTransform ButtonsTable;

	public GarrisonsLabelButton FriendlyGarrisonsButton;

	public GarrisonsLabelButton HostileGarrisonsButton;

	private List<Garrison> friendlyGarrisons = new List<Garrison>();

	private List<Garrison> hostileGarrisons = new List<Garrison>();
}
