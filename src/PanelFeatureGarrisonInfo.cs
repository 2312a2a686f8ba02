/*
 * Fills a garrison tooltip from the bound target. Bind checks the target and context, then
 * RefreshTitleAndColor takes the title and tint from the target's title and color providers.
 * RefreshFleetInformation then fills command points, the hero, expedition power, invisibility
 * status, ship counts by size, health, manpower, movement, action points and fighter/bomber
 * counts, and the transform rearranges its children. The size dictionary and the fixed size order
 * are created in Initialize and must exist before Bind reaches RefreshShipsCountBySize.
 * FailAndHide is overridden so the failure message also appears in the title label.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Text;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PanelFeatureGarrisonInfo : GuiPanelFeature
{
	public AgePrimitiveImage TitleBackground;
	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveLabel CommandValue;

	public AgeTransform HeroGroup;
	public AgePrimitiveImage HeroPortrait;
	public AgePrimitiveLabel HeroTitle;

	public AgePrimitiveLabel ShipCountsLabel;
	public AgeTransform CountBySizeTable;
	public Transform CountBySizeDupletPrefab;

	public AgeTransform FleetExpeditionPowerGroup;
	public AgePrimitiveLabel FleetExpeditionPowerValue;

	public AgeTransform FleetInvisibilityStatusGroup;
	public AgePrimitiveImage FleetInvisibilityStatusIcon;
	public AgePrimitiveLabel FleetInvisibilityStatusLabel;

	public AgePrimitiveLabel HealthLabel;
	public AgePrimitiveLabel ManpowerLabel;
	public AgePrimitiveLabel MovementLabel;
	public AgePrimitiveLabel ActionPointLabel;

	//Add the fighters/bombers
	public AgeTransform FighterBomberGroup;
	public AgePrimitiveLabel FighterLabel;
	public AgePrimitiveLabel BomberLabel;

	/// <summary>
	/// Appends one bracketed suffix to the label's existing text, with markers in the fixed order
	/// intimidation, wardOfTheEmperor, kamikaze. For example, fakeMilitaryPower and kamikaze set
	/// gives " ([intimidation][kamikaze])". With all three flags false the label is left unchanged.
	/// The suffix is appended rather than assigned, so callers set the label's text for this bind
	/// first or suffixes pile up.
	/// </summary>
	public static void AddHonorActionBonusesToLabel(AgePrimitiveLabel label, bool fakeMilitaryPower, bool honorFleetBonuses, bool kamikaze)
	{
		if (fakeMilitaryPower || kamikaze || honorFleetBonuses)
		{
			var titleAddon = " (";
			if (fakeMilitaryPower)
			{
				titleAddon += "[intimidation]";
			}
			if (honorFleetBonuses)
			{
				titleAddon += "[wardOfTheEmperor]";
			}
			if (kamikaze)
			{
				titleAddon += "[kamikaze]";
			}
			titleAddon += ")";
			label.Text += titleAddon;
		}
	}

	/// <summary>
	/// The checks run in order (null target, null context, not an IGarrisonInfoProvider). Each
	/// failure hides the panel through FailAndHide and returns before any field is filled.
	/// </summary>
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);

		if (target == null)
		{
			this.FailAndHide("Target is null.");
			return;
		}

		if (context == null)
		{
			this.FailAndHide("Context is null.");
			return;
		}

		IGarrisonInfoProvider garrisonInfoProvider = this.target as IGarrisonInfoProvider;
		if (garrisonInfoProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IGarrisonInfoProvider.", this.target);
			return;
		}

		this.RefreshTitleAndColor();
		this.RefreshFleetInformation(garrisonInfoProvider);

		//Force the reflow of the transform in order to account for the changes that occur
		this.AgeTransform.ArrangeChildren();
	}

	/// <summary>
	/// Only args[0] is substituted into the title text, so "Target '{0}' is not a IColorProvider."
	/// shows the target's string form. With no args the format is shown as is, braces included. The
	/// full argument list still goes to the base call.
	/// </summary>
	protected override void FailAndHide(string format, params object[] args)
	{
		if (args != null && args.Length > 0)
		{
			this.TitleLabel.Text = string.Format(format, args[0]);
		}
		else
		{
			this.TitleLabel.Text = format;
		}
		base.FailAndHide(format, args);
	}

	/// <summary>
	/// The four sizes added below fix both the number of rows in the count table and their order:
	/// small, medium, large, mothership.
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();

		this.shipCountBySize = new Dictionary<string, int>();
		this.sortedShipSizes = new List<string>();
		this.sortedShipSizes.Add(Ship.ShipSizeSmall);
		this.sortedShipSizes.Add(Ship.ShipSizeMedium);
		this.sortedShipSizes.Add(Ship.ShipSizeLarge);
		this.sortedShipSizes.Add(Ship.ShipSizeMothership);
		this.CountBySizeTable.StrictVisibility = true;
	}

	/// <summary>
	/// The title is written before the color check. If the color provider is missing, FailAndHide
	/// then replaces that title with the failure message.
	/// </summary>
	private void RefreshTitleAndColor()
	{
		ITitleProvider titleProvider = this.target as ITitleProvider;
		if (titleProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a ITitleProvider.", target);
			return;
		}

		this.TitleLabel.Text = titleProvider.Title;

		IColorProvider colorProvider = this.target as IColorProvider;
		if (colorProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IColorProvider.", target);
			return;
		}

		this.TitleLabel.TintColor = colorProvider.Color;
		this.TitleBackground.TintColor = colorProvider.Color;
	}

	private void RefreshFleetInformation(IGarrisonInfoProvider garrisonInfoProvider)
	{
		this.CommandValue.Text = garrisonInfoProvider.CommandPoints.ToString(0, false, false);

		Hero assignedHero = garrisonInfoProvider.AssignedHero;
		// Portrait and hero title are refreshed only while a hero is assigned. A hidden group
		// keeps whatever an earlier bind put there.
		this.HeroGroup.Visible = (assignedHero != null);
		if (this.HeroGroup.Visible)
		{
			GuiHero guiHero = new GuiHero(assignedHero);
			this.HeroPortrait.Image = guiHero.GetImage(Gui.ImageSize.Large);

			this.HeroTitle.Text = Gui.Localize("%PanelFeatureFleetCommanderFormat", guiHero.Title, guiHero.Level.ToString());
		}

		float expeditionPower = garrisonInfoProvider.ExpeditionPower;
		// Power of zero or below hides the group, so a negative value is never shown.
		if (expeditionPower > 0)
		{
			this.FleetExpeditionPowerGroup.Visible = true;
			this.FleetExpeditionPowerValue.Text = expeditionPower.ToString(0, false, false);
		}
		else
		{
			this.FleetExpeditionPowerGroup.Visible = false;
		}

		this.FleetInvisibilityStatusGroup.Visible = garrisonInfoProvider.IsInvisible;
		if (this.FleetInvisibilityStatusGroup.Visible)
		{
			// An invisible fleet that has been detected gets the detected status; otherwise it
			// gets the plain invisible status. The icon and label both come from the chosen
			// status.
			GuiFleetStatus guiFleetStatus = new GuiFleetStatus(garrisonInfoProvider.InvisibilityDetected ? GuiFleetStatus.FleetStatusInvisibilityDetected : GuiFleetStatus.FleetStatusInvisible);
			this.FleetInvisibilityStatusIcon.Image = guiFleetStatus.GetImage(Gui.ImageSize.SmallExtended);
			this.FleetInvisibilityStatusLabel.Text = guiFleetStatus.Title;
		}

		this.RefreshShipsCountBySize(garrisonInfoProvider);
		this.RefreshSimpleStats(garrisonInfoProvider);
		this.RefreshFighterBomber(garrisonInfoProvider);
	}

	/// <summary>
	/// Counts ships per size key into the reused dictionary. Sizes small, small, large give {small:
	/// 2, large: 1} and a total of 3. Totals above one use the plural format. A total of 0 or 1
	/// uses the single format, so an empty fleet reads "0" with the single wording.
	/// </summary>
	private void RefreshShipsCountBySize(IGarrisonInfoProvider garrisonInfoProvider)
	{
		this.shipCountBySize.Clear();
		IEnumerable<GuiShip> guiShips = garrisonInfoProvider.GetGuiShips();
		int shipCount = 0;
		foreach (GuiShip guiShip in guiShips)
		{
			if (this.shipCountBySize.ContainsKey(guiShip.Size))
			{
				this.shipCountBySize[guiShip.Size]++;
			}
			else
			{
				this.shipCountBySize.Add(guiShip.Size, 1);
			}
			shipCount++;
		}

		if (shipCount > 1)
		{
			this.ShipCountsLabel.Text = Gui.Localize("%PanelFeatureShipCountFormatPlural", shipCount.ToString());
		}
		else
		{
			this.ShipCountsLabel.Text = Gui.Localize("%PanelFeatureShipCountFormatSingle", shipCount.ToString());
		}

		// One row is reserved per entry of sortedShipSizes, and each is filled by
		// RefreshCountBySize. A ship whose size is not in that list adds to the total but has no
		// row.
		this.CountBySizeTable.ReserveChildren(this.sortedShipSizes.Count, this.CountBySizeDupletPrefab, "Item");
		this.CountBySizeTable.RefreshChildrenIList(this.sortedShipSizes, new AgeTransform.RefreshTableItem<string>(this.RefreshCountBySize));
	}

	private void RefreshSimpleStats(IGarrisonInfoProvider garrisonInfoProvider)
	{
		this.RefreshHealth(garrisonInfoProvider);
		this.RefreshManpower(garrisonInfoProvider);

		this.MovementLabel.Text = string.Format("{0}/{1}", garrisonInfoProvider.MovementPoints.ToString(0, false, false), garrisonInfoProvider.MaximumMovementPoints.ToString(0, false, false));
		// Only the ward-of-the-emperor marker can be added to movement.
		PanelFeatureGarrisonInfo.AddHonorActionBonusesToLabel(this.MovementLabel, false, garrisonInfoProvider.ShowHonorFleetBonuses, false);

		// Action points are always shown against a fixed maximum of 1.
		this.ActionPointLabel.Text = string.Format("{0}/1", garrisonInfoProvider.ActionPoints.ToString(0, false, false));
	}

	private void RefreshFighterBomber(IGarrisonInfoProvider garrisonInfoProvider)
	{
		// Layouts without this group skip fighters and bombers entirely. Otherwise the labels are
		// set and the group is hidden when both counts are at most float.Epsilon.
		if (this.FighterBomberGroup != null)
		{
			float fighter = garrisonInfoProvider.FighterUnitsCount;
			float bomber = garrisonInfoProvider.BomberUnitsCount;
			this.FighterLabel.Text = fighter.ToString(0, false, false);
			this.BomberLabel.Text = bomber.ToString(0, false, false);
			this.FighterBomberGroup.Visible = fighter > float.Epsilon || bomber > float.Epsilon;
		}
	}

	private void RefreshHealth(IGarrisonInfoProvider garrisonInfoProvider)
	{
		float health = garrisonInfoProvider.Health;
		float maximumHealth = garrisonInfoProvider.MaximumHealth;
		float healthRegenPercentage = garrisonInfoProvider.HealthRegenPercentage;

		// The second argument of FormatAmount is true only for amounts of 100000 or more; each of
		// the two values is tested on its own.
		string healthString = Gui.FormatAmount(health, (health >= 100000f), Gui.Rounding.Floor, false, 0);
		string maximumHealthString = Gui.FormatAmount(maximumHealth, (maximumHealth >= 100000f), Gui.Rounding.Floor, false, 0);

		// The regeneration suffix appears only while health is below its maximum. The intimidation
		// marker is then appended when the target reports fake health.
		if (health < maximumHealth)
		{
			this.HealthLabel.Text = string.Format("{0}/{1}  [blue-gray]{2}/[turn]#REVERT#", healthString, maximumHealthString, healthRegenPercentage.ToString(0, true, true));
		}
		else
		{
			this.HealthLabel.Text = string.Format("{0}/{1}", healthString, maximumHealthString);
		}
		PanelFeatureGarrisonInfo.AddHonorActionBonusesToLabel(this.HealthLabel, garrisonInfoProvider.HasFakeHealth, false, false);
	}

	private void RefreshManpower(IGarrisonInfoProvider garrisonInfoProvider)
	{
		float manpower = garrisonInfoProvider.Manpower;
		// The maximum is raised to the current manpower, so the label never shows a value above
		// its maximum. For example, 120 manpower with a maximum of 100 displays 120/120.
		float maximumManpower = Mathf.Max(garrisonInfoProvider.Manpower, garrisonInfoProvider.MaximumManpower);

		string manpowerString = Gui.FormatAmount(manpower, true, Gui.Rounding.Floor, false, 0);
		string maximumManpowerString = Gui.FormatAmount(maximumManpower, true, Gui.Rounding.Floor, false, 0);

		// The troop string is built before the branch, so FormatTroops runs and can log warnings
		// even when the label ends up as "-".
		string manpowerTroopsString = this.FormatTroops(manpower);

		// A zero maximum can only occur when both manpower and its maximum are at most zero; that
		// case shows a dash.
		if (maximumManpower == 0f)
		{
			this.ManpowerLabel.Text = "-";
		}
		else if (manpower < maximumManpower)
		{
			float manpowerRegen = garrisonInfoProvider.ManpowerRegen;
			string manpowerRegenString = Gui.FormatAmount(manpowerRegen, true, Gui.Rounding.Floor, true, 0);
			this.ManpowerLabel.Text = string.Format("{0}/{1}  [blue-gray]{2}/[turn]#REVERT#  {3}", manpowerString, maximumManpowerString, manpowerRegenString, manpowerTroopsString);
		}
		else
		{
			this.ManpowerLabel.Text = string.Format("{0}/{1}  {2}", manpowerString, maximumManpowerString, manpowerTroopsString);
		}
	}

	/// <summary>
	/// Every row gets its size icon. Sizes absent from this bind's dictionary show "0" at alpha
	/// 0.1, so all four rows stay in place and missing sizes appear faded.
	/// </summary>
	private void RefreshCountBySize(AgeTransform item, string shipSize, int index)
	{
		ValueDuplet shipSizeDuplet = item.GetComponent<ValueDuplet>();
		shipSizeDuplet.Symbol.Image = Gui.GetTexture(shipSize, Gui.ImageSize.Small, null);
		if (this.shipCountBySize.ContainsKey(shipSize))
		{
			shipSizeDuplet.Value.Text = this.shipCountBySize[shipSize].ToString();
			item.Alpha = 1f;
		}
		else
		{
			shipSizeDuplet.Value.Text = "0";
			item.Alpha = 0.1f;
		}
	}

	/// <summary>
	/// Needs the context to be an Empire with a DepartmentOfDefense. Otherwise it logs a warning
	/// and returns an empty string. The shared builder is reset by setting Length to 0, and each
	/// unlocked troop type (taken by index from 0 to TroopTypeCount - 1) adds its symbol and its
	/// count.
	/// </summary>
	private string FormatTroops(float manpower)
	{
		this.stringBuilder.Length = 0;
		Empire empire = this.context as Empire;
		if (empire == null)
		{
			Gui.LogWarning("The context is not an Empire");
			return string.Empty;
		}

		DepartmentOfDefense empireDefense = empire.GetAgency<DepartmentOfDefense>();
		if (empireDefense == null)
		{
			Gui.LogWarning("Could not retrieve the DepartmentOfDefense of empire {0}", new object[] { empire.Name });
			return string.Empty;
		}

		for (int i = 0; i < GroundBattle.TroopTypeCount; i++)
		{
			var troopType = (GroundBattleTroopType)i;
			if (empireDefense.HasUnlockedTroopType(troopType))
			{
				if (i > 0)
				{
					this.stringBuilder.Append(" ");
				}

				this.stringBuilder.Append("[blue-gray]");
				this.stringBuilder.Append(Gui.GetSymbolString("Troop" + troopType + "Common", false, false));
				this.stringBuilder.Append(" ");
				this.stringBuilder.Append("#REVERT#");
				this.stringBuilder.Append(GetTroopCount(troopType, manpower, empireDefense));
			}
		}

		return this.stringBuilder.ToString();
	}

	/// <summary>
	/// Count = round(weight share × manpower / cost). For example, a weight of 2 out of a total of
	/// 4, 300 manpower and a cost of 50 give 0.5 × 300 / 50 = 3. A total weight of zero makes the
	/// share 0.
	/// </summary>
	private int GetTroopCount(GroundBattleTroopType troopType, float manpower, DepartmentOfDefense departmentOfDefense)
	{
		float troopTotalWeights = departmentOfDefense.GetTroopTotalWeight();
		float troopWeightPercentage = (troopTotalWeights == 0f ? 0f : (departmentOfDefense.GetTroopWeight(troopType) / troopTotalWeights));
		float troopCost = departmentOfDefense.GetTroopCost(troopType);

		return Mathf.RoundToInt(troopWeightPercentage * manpower / troopCost);
	}

	/// <summary>
	/// Rebuilt at the start of each RefreshShipsCountBySize and read by RefreshCountBySize during
	/// the table refresh that follows.
	/// </summary>
	private Dictionary<string, int> shipCountBySize;

	private List<string> sortedShipSizes;

	/// <summary>
	/// Scratch buffer reused by every FormatTroops call.
	/// </summary>
	private StringBuilder stringBuilder = new StringBuilder();
}
