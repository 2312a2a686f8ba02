/*
 * Turns one ship's encounter data into what a battle screen shows: names, images, role, size and
 * formatted stat strings. Most numbers come from GetPropertyValue, which reads the encounter data
 * and falls back to 0 when the ship is missing or disposed. The weapon and absorption figures read
 * the design's ship instead. Camouflage and the displayed-multiplier rules depend on IsPlayerOwner
 * and the player's alliance, so a ship can appear with a camouflaged design and scaled power or
 * health. Repository services and the camouflaged design are looked up on first use and kept in
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Game;

/// <summary>
/// GetStatValue reaches the ShipStat...Property members by building their names at run time, so
/// renaming any of them breaks those lookups without a compile error.
/// </summary>
public class GuiBattleShip : GuiWrapper, IShipInfoProvider, IShipResourceTransferInfoProvider, IPropertiesProvider, IRangeEfficiencyProvider
{
    /// <summary>
    /// Filled by CamouflagedShipDesign. It stays null when the GUID resolves to no ShipDesign, and
    /// in that case the lookup runs again on every read.
    /// </summary>
    private ShipDesign camouflagedDesign;
    /// <summary>
    /// Resolved on the first IsPlayerOwner read and reused after that.
    /// </summary>
    private IPlayerControllerRepositoryService playerControllerRepositeryService;
    /// <summary>
    /// Resolved on the first GetShipDesignFromGUID call and reused after that.
    /// </summary>
    private IGameEntityRepositoryService gameEntityRepositeryService;

    /// <summary>
    /// The wrapper's name is the ship GUID as text. A failed retreat marks the group as destroyed,
    /// the same as a Destroyed status, so Health reports 0 for a resurrected ship in that group.
    /// </summary>
    public GuiBattleShip(IEncounterShipRequestedData shipData, EncounterEntityStatus groupStatus, bool handleCamouflage = true, bool failedRetreat = false)
        : base(shipData.ShipGUID.ToString())
    {
        ShipData = shipData;
        this.GroupDestroyed = (groupStatus == EncounterEntityStatus.Destroyed || failedRetreat);
        this.GroupDeactivated = (groupStatus == EncounterEntityStatus.Deactivated);
        this.HandleCamouflage = handleCamouflage;
    }

    #region IShipInfoProvider Members

    public IEncounterShipRequestedData ShipData { get; private set; }

    public GameEntityGUID GUID { get { return this.ShipData.ShipGUID; } }

    public ShipDesign ShipDesign { get { return ShipData.ShipDesign; } }

    public ShipDesign CamouflagedShipDesign
    {
        get
        {
            // Resolves the design from the camouflaged GUID on the first read. Role, Title and
            // GetImage read it when ShowCamouflage is true.
            if (camouflagedDesign == null)
            {
                var minorManagementService = Services.GetService<IMinorManagementService>();
                Game.AssertNotNull(minorManagementService);
                camouflagedDesign = GetShipDesignFromGUID(ShipData.CamouflagedShipDesignGUID);
            }

            return camouflagedDesign;
        }
    }

    public bool HandleCamouflage { get; private set; }

    /// <summary>
    /// True for a camouflaged ship that the active player does not own, provided the constructor
    /// allowed camouflage handling. For the player's own ships this is false, so they always show
    /// their real design.
    /// </summary>
    public bool ShowCamouflage { get { return this.IsCamouflaged && !this.IsPlayerOwner && this.HandleCamouflage; } }

    public bool IsReallyIncluded
    {
        get
        {
            return ShipData.ActiveInEncounter;
        }
    }

    public bool IsDestroyed
    {
        get
        {
            return ShipData.Status == EncounterEntityStatus.Destroyed;
        }
    }

    public bool IsResurrected
    {
        get
        {
            return ShipData.Status == EncounterEntityStatus.Resurrected;
        }
    }

    public bool HasKamikazed
    {
        get
        {
            // This reads ShipData directly rather than going through the GetPropertyValue
            // fallback. The property works as a flag: any value above 0 counts as true.
            return ShipData.GetPropertyValue(SimulationProperties.EncounterShip.ShipHasKamikazed) > 0.0f;
        }
    }

    public bool IsCaptured
    {
        get
        {
            // The Deactivated status is what this wrapper reports as captured.
            return ShipData.Status == EncounterEntityStatus.Deactivated;
        }
    }

    public bool IsInvisible
    {
        get
        {
            // Same flag test as HasKamikazed: any value above 0 means invisible.
            return ShipData.GetPropertyValue(SimulationProperties.EncounterShip.IsInvisible) > 0.0f;
        }
    }

    #endregion

    #region IGuiFleetProvider Members

    public override string Category
    {
        get { return "CategoryShip"; }
    }

    public override Color Color
    {
        get 
        {
            // With no empire, the error is logged and magenta is returned in place of an empire
            // color.
            if (this.Empire == null)
            {
                Gui.LogError("Trying to get the color of a GuiBattleShip with no Empire.");
                return Color.magenta;
            }

            return this.Empire.Color;
        }
    }

    public Empire Empire
    {
        get { return this.ShipData.Empire; }
    }

    public StaticString Role
    {
        get
        {
            if (this.ShipDesign == null)
            {
                Gui.LogError("Trying to get the Role of a GuiBattleShip with no ShipDesign.");
                return null;
            }

            if (this.ShipDesign.Role == null)
            {
                Gui.LogError("Trying to get the Role of a GuiBattleShip with no Role in its ShipDesign.");
                return null;
            }

            // The null checks above run on the real design. When camouflage shows, the role name
            // comes from the camouflaged design instead.
            if (this.ShowCamouflage)
            {
                return this.CamouflagedShipDesign.Role.Name;
            }

            return this.ShipDesign.Role.Name;
        }
    }

    public StaticString Size
    {
        get
        {
            if (this.ShipDesign == null)
            {
                Gui.LogError("Trying to get the Size of a GuiBattleShip with no ShipDesign.");
                return null;
            }

            if (this.ShipDesign.Ship == null)
            {
                Gui.LogError("Trying to get the Size of a GuiBattleShip with no Ship in its ShipDesign.");
                return null;
            }
            
            // Size is read from the design ship's size descriptor, not from the encounter data.
            return this.ShipDesign.Ship.GetDescriptorNameFromType(Ship.ShipSizeDescriptorType);
        }
    }

	public StaticString Level
	{
		get 
		{
            return this.ShipData.LevelName;
		}
	}

	public float CurrentExperience
	{
		get
		{
			return GetPropertyValue(SimulationProperties.Ship.Experience);
		}
	}
	
	public float NextLevelExperience
	{
		get 
		{
			return GetPropertyValue(SimulationProperties.Ship.NextLevelRequestedExperience);
		}
	}
	
	public float ExperiencePerTurn
	{
		get 
		{
			return 0f;
		}
	}

    /// <summary>
    /// Both probe stock values are fixed at -1 here, and no stock is read from the ship.
    /// </summary>
    public float CurrentProbeStock
	{
		get 
		{
            return -1f;
		}
	}

    public float MaximumProbeStock
    {
        get
        {
            return -1f;
        }
    }

    public string ExpeditionPower
    {
        get { return string.Empty; }
    }

    public string AutomatedShipCargo
    {
        get { return string.Empty; }
    }

    public bool IsMercenary
    {
        // False when the encounter data holds no ship.
        get { return this.ShipData.Ship != null && this.ShipData.Ship.IsMercenary; }
    }

    public bool IsCamouflaged
    {
        get
        {
            return (this.ShipData != null) && (this.ShipData.IsCamouflaged);
        }
    }

    #endregion

    #region IPropertiesProvider Members

    public string ShipStatOffensiveMilitaryPowerProperty
    {
        get
        {
            // Scaled by ShownMilitaryPowerMultiplier before formatting. For example, 120 offensive
            // power with a multiplier of 1.5 displays as 180.
            return (GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower) * this.ShownMilitaryPowerMultiplier).ToString(0, false, false);
        }
    }

    public string ShipStatDefensiveMilitaryPowerProperty
    {
        get
        {
            return (GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower) * this.ShownMilitaryPowerMultiplier).ToString(0, false, false);
        }
    }

    public string ShipStatManpowerProperty
    {
        get
        {
            float maxManpower = GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);

            // A maximum of 0 or less displays "-". Otherwise the result is stock over maximum, so
            // 3 of 5 gives "3/5".
            if (maxManpower <= 0) 
            {
				return "-";
            }

			return string.Format("{0}/{1}", GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock).ToString(0, false, false), maxManpower.ToString(0, false, false));
        }
    }

    public string ShipStatHealthProperty
    {
		get
		{
            // Both halves go through Health and MaximumHealth, so they carry the shown-health
            // multiplier, and the current value also carries the destroyed-group rule.
            return string.Format("{0}/{1}", this.Health.ToString(0, false, false), this.MaximumHealth.ToString(0, false, false));
		}
    }

    public string ShipStatMovementProperty
    {
        get
        {
            return string.Format("{0}/{1}", 
                GetPropertyValue(SimulationProperties.Ship.Movement).ToString(0, false, false), 
                GetPropertyValue(SimulationProperties.Ship.MaximumMovement).ToString(0, false, false));
        }
    }

    public string ShipStatCommandPointsProperty
    {
        get
        {
            return this.CommandPoints.ToString();
        }
    }

    public float Health
    {
        get
        {
			// A resurrected ship whose group was destroyed, or failed to retreat, reports 0 health
			// whatever its stored value.
			if (this.IsResurrected && this.GroupDestroyed)
            {
				return 0.0f;
            }

            // Multiplied by ShownHealthMultiplier, so non-allied ships can show scaled health.
            return GetPropertyValue(SimulationProperties.Ship.Health) * this.ShownHealthMultiplier;
        }
    }

    public float MaximumHealth
    {
		get
        {
            return GetPropertyValue(SimulationProperties.Ship.MaximumHealth) * this.ShownHealthMultiplier;
        }
    }

    public float Shield
    {
		get
        {
            return GetPropertyValue(SimulationProperties.Ship.Shield);
        }
    }

    public float MaximumShield
    {
		get
        {
            return GetPropertyValue(SimulationProperties.Ship.MaximumShield);
        }
    }

    public int CommandPoints
    {
        get
        {
            // Mathf.RoundToInt rounds to the nearest integer, so 2.6 becomes 3.
            return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.Ship.CommandPoints));
        }
    }

    public float MilitaryPower
    {
        get
        {
            return GetPropertyValue(SimulationProperties.Ship.MilitaryPower);
        }
    }

    public float RelativeMilitaryPower
    {
        get
        {
            return GetPropertyValue(SimulationProperties.Ship.RelativeMilitaryPower);
        }
    }

    /// <summary>
    /// The weapon powers read the design's ship, not the encounter data. They therefore show design
    /// figures and skip the disposed-ship fallback of GetPropertyValue.
    /// </summary>
    public float KineticPower
    {
        get
        {
            if (this.ShipDesign == null)
            {
                Gui.LogError("Trying to get the KineticPower of a GuiBattleShip with no ShipDesign.");
                return 0.0f;
            }
            return ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondKinetic);
        }
    }

    public float MissilePower
    {
        get
        {
             if (this.ShipDesign == null)
            {
                Gui.LogError("Trying to get the MissilePower of a GuiBattleShip with no ShipDesign.");
                return 0.0f;
            }
             return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondMissile);
        }
    }

    public float LaserPower
    {
        get
        {
            if (this.ShipDesign == null)
            {
                Gui.LogError("Trying to get the LaserPower of a GuiBattleShip with no ShipDesign.");
                return 0.0f;
            }
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondLaser);
        }
    }

    public float BeamPower
    {
        get
        {
            if (this.ShipDesign == null)
            {
                Gui.LogError("Trying to get the BeamPower of a GuiBattleShip with no ShipDesign.");
                return 0.0f;
            }
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondBeam);
        }
    }

    public float FighterUnitsCount
    {
        get { return this.GetPropertyValue(SimulationProperties.Ship.FighterUnitsCount); }
    }

    public float BomberUnitsCount
    {
        get { return this.GetPropertyValue(SimulationProperties.Ship.BomberUnitsCount); }
    }

    public float PlatingAbsorption
    {
        get
        {
            if (this.ShipDesign == null)
            {
                Gui.LogError("Trying to get the PlatingAbsorption of a GuiBattleShip with no ShipDesign.");
                return 0.0f;
            }
            float platingAbsorption = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullPlatingAbsorption);
            float hullWeakness = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);

            // This is the ratio of plating to plating plus weakness. Plating 30 and weakness 10
            // give 30 / 40 = 0.75. When both are 0, the float division yields NaN.
            return platingAbsorption / (platingAbsorption + hullWeakness);
        }
    }

    public float ShieldAbsorption
    {
        get
        {
            if (this.ShipDesign == null)
            {
                Gui.LogError("Trying to get the ShieldAbsorption of a GuiBattleShip with no ShipDesign.");
                return 0.0f;
            }
            float shieldAbsorption = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShieldAbsorption);
            float hullWeakness = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);

            // Same ratio as PlatingAbsorption, with shield absorption in place of plating: shield
            // 20 and weakness 20 give 0.5.
            return shieldAbsorption / (shieldAbsorption + hullWeakness);
        }
    }

    public float ShownMilitaryPowerMultiplier
    {
        get
        {
            // Returns 1 (no scaling) when the data, ship or empire is missing, or when the ship
            // belongs to the player.
            if (this.ShipData == null || this.ShipData.Ship == null || this.ShipData.Ship.Empire == null || this.IsPlayerOwner)
            {
                return 1.0f;
            }

            var services = Services.GetService<IAllianceRepositoryService>();
            // The alliance is looked up for Gui.PlayerEmpire, while IsPlayerOwner compares against
            // the active player controller's empire. Ships allied with the player are shown
            // unscaled; all others use their own multiplier property.
            Alliance alliance = services.FindAllianceOf(Gui.PlayerEmpire);
            if (alliance != null && alliance.Contains(this.ShipData.Ship.Empire))
            {
                return 1.0f;
            }
            else
            {
                return this.ShipData.Ship.GetPropertyValue(SimulationProperties.Ship.ShownMilitaryPowerMultiplier);
            }
        }
    }

    public bool HasFakeMilitaryPower
    {
        get
        {
            // Only the player's own ships can return true here. It is true when their multiplier
            // is above 1, a multiplier that ShownMilitaryPowerMultiplier never applies for the
            // owner.
            if (this.ShipData == null || this.ShipData.Ship == null || this.ShipData.Ship.Empire == null || !this.IsPlayerOwner)
            {
                return false;
            }

            return (this.ShipData.Ship.GetPropertyValue(SimulationProperties.Ship.ShownMilitaryPowerMultiplier) > 1.0f);
        }
    }

    public float ShownHealthMultiplier
    {
        get
        {
            // Same missing-data, owner and ally rules as ShownMilitaryPowerMultiplier, but using
            // the health multiplier property.
            if (this.ShipData == null || this.ShipData.Ship == null || this.ShipData.Ship.Empire == null || this.IsPlayerOwner)
            {
                return 1.0f;
            }

            var services = Services.GetService<IAllianceRepositoryService>();
            Alliance alliance = services.FindAllianceOf(Gui.PlayerEmpire);
            if (alliance != null && alliance.Contains(this.ShipData.Ship.Empire))
            {
                return 1.0f;
            }
            else
            {
                return this.ShipData.Ship.GetPropertyValue(SimulationProperties.Ship.ShownHealthMultiplier);
            }
        }
    }

    public bool HasFakeHealth
    {
        get
        {
            // Mirrors HasFakeMilitaryPower for the health multiplier: only the player's own ships
            // with a value above 1 return true.
            if (this.ShipData == null || this.ShipData.Ship == null || this.ShipData.Ship.Empire == null || !this.IsPlayerOwner)
            {
                return false;
            }

            return (this.ShipData.Ship.GetPropertyValue(SimulationProperties.Ship.ShownHealthMultiplier) > 1.0f);
        }
    }

    public bool ShowIsKamikaze
    {
        get
        {
            if (this.ShipData.Ship == null)
            {
                return false;
            }
            return this.ShipData.Ship.IsKamikaze;
        }
    }

    public bool ShowHonorFleetBonuses
    {
        get
        {
            // Only the player's own ship garrisoned in a Fleet can show honor bonuses. Any other
            // garrison type gives false at the cast below.
            if (this.ShipData.Ship == null || this.ShipData.Ship.Garrison == null || this.ShipData.Ship.Empire == null || this.ShipData.Ship.Empire != Gui.PlayerEmpire)
            {
                return false;
            }
            Fleet fleet = this.ShipData.Ship.Garrison as Fleet;
            return (fleet != null) ? fleet.HasHonorFleetBonuses : false;
        }
    }

    #endregion

    #region IGuiWrapper implementation
    public override string Title
    {
        get
        {
            if (this.ShipDesign == null)
            {
                Gui.LogError("Trying to get the Title of a GuiBattleShip with no ShipDesign.");
                return string.Empty;
            }

            if (this.ShowCamouflage)
            {
                // A camouflaged title is built from the real ship combined with the camouflaged
                // design.
                return GuiShip.GetTitle(ShipData.Ship, CamouflagedShipDesign);
            }

            return this.ShipDesign.LocalizedName;
        }
    }

    public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
    {
        if (this.ShipDesign == null)
        {
            Gui.LogError("Trying to get the FullTitle of a GuiBattleShip with no ShipDesign.");
            return string.Empty;
        }

        string title = this.Title;
        string fullTitle = title;
        if (wordWrap)
        {
            // A DisplayedRevision of 0 or 1 adds nothing. With wordWrap, "Scout" at revision 3
            // becomes "Scout 3" and is not truncated.
            if (this.ShipDesign.DisplayedRevision > 1U)
            {
                fullTitle = title + " " + this.ShipDesign.DisplayedRevision.ToString();
            }
        }
        else if (this.ShipDesign.DisplayedRevision > 1U)
        {
            string suffix = this.ShipDesign.DisplayedRevision.ToString();
            // Truncates the title to fit the label while keeping the revision number as a suffix.
            AgeUtils.TruncateStringWithSuffix(title, suffix, label, out fullTitle, '.');
        }
        else
        {
            // With no revision to show, the title alone is truncated to fit the label.
            AgeUtils.TruncateString(title, label, ref fullTitle, '.');
        }
        return fullTitle;
    }


    public override Texture2D GetImage(StaticString size)
    {
        if (this.ShipDesign == null)
        {
            Gui.LogError("Trying to get the Image of a GuiBattleShip with no ShipDesign.");
            return null;
        }

        // A camouflaged ship shows the camouflaged design's hull image.
        if (this.ShowCamouflage)
        {
            return Gui.GetTexture(this.CamouflagedShipDesign.HullGuiElementName, size, null);
        }

        return Gui.GetTexture(this.ShipDesign.HullGuiElementName, size, null);
    }
    #endregion

    public float GetDPSByType(WeaponType weaponType)
    {
        return UnityEngine.Random.Range(0f, 100f);
    }

    public List<Medal> GetMedals()
    {
        var medalHolder = this.ShipData as IMedalHolder;

        // Returns null, not an empty list, when the encounter data does not hold medals.
        if (medalHolder == null)
        {
            return null;
        }

        return medalHolder.Medals;
    }

    public float GetPropertyValue(StaticString propertyName)
    {
        // Returns 0 when the data or ship is missing or the ship has been disposed. Otherwise the
        // value comes from the encounter data, not the ship.
        if (this.ShipData != null && this.ShipData.Ship != null && !this.ShipData.Ship.Disposed)
        {
            return ShipData.GetPropertyValue(propertyName);
        }

        return 0f;
    }

    public string GetStatValue(StaticString statName, bool formatHighAmount = false)
    {
        // Looks up a public property named statName plus "Property", so "ShipStatHealth" finds
        // ShipStatHealthProperty. statName must match one, because a missing property leaves
        // statProperty null.
        PropertyInfo statProperty = this.GetType().GetProperty(statName + "Property");
        System.Object statValue = statProperty.GetValue(this, null);

        // A float goes through Gui.FormatAmount only when formatHighAmount is set. Every other
        // value is cast to string, so the target property must return a string in that case.
        if (statValue is float && formatHighAmount)
        {
            return Gui.FormatAmount((float)statValue, true, false, false);
        }

        return (string)statValue;
    }

    #region IRangeEfficiencyProvider Members

    public Dictionary<StaticString, float> GetRangeEfficiencies()
    {
        // Range efficiencies are computed by GuiShip from the encounter's ship.
        return GuiShip.ComputeRangeEfficiencies(this.ShipData.Ship);
    }

    #endregion

    /// <summary>
    /// Gets the ship design directly from the game entity repository.
    /// </summary>
    private ShipDesign GetShipDesignFromGUID(GameEntityGUID shipDesignGUID)
    {
        // Fetched lazily on the first call, then reused.
        if (this.gameEntityRepositeryService == null)
        {
            this.gameEntityRepositeryService = Services.GetService<IGameEntityRepositoryService>();
            Gui.AssertNotNull(this.gameEntityRepositeryService);
        }

        IGameEntity gameEntity = null;
        // Returns null when the GUID is unknown, and the cast below also yields null when the
        // entity is not a ShipDesign.
        if (!this.gameEntityRepositeryService.TryGetValue(shipDesignGUID, out gameEntity))
        {
            return null;
        }

        ShipDesign shipDesign = gameEntity as ShipDesign;
        return shipDesign;
    }

    #region IGuiFleetProvider Members

	/// <summary>
	/// Set by the constructor from the group status. Health reads GroupDestroyed.
	/// </summary>
	public bool GroupDestroyed { get; set; }
	public bool GroupDeactivated { get; set; }

    #endregion

    #region IGuiFleetProvider Members

	public bool IsPlayerOwner
    {
		get
		{
			// Fetched lazily on the first read, then reused.
			if (this.playerControllerRepositeryService == null)
			{
				this.playerControllerRepositeryService = Services.GetService<IPlayerControllerRepositoryService>();
				Gui.AssertNotNull (this.playerControllerRepositeryService);
			}
			
			// A missing ship is never counted as owned by the player.
			return this.ShipData.Ship != null && (this.playerControllerRepositeryService.ActivePlayerController.Empire == this.ShipData.Ship.Empire);
		}
    }

    #endregion

    #region IShipResourceTransferInfoProvider Members


    /// <summary>
    /// Both lifeforce transfer values are fixed at 0 for battle ships.
    /// </summary>
    public float MaximumLifeforceTransferPerTurn
    {
        get { return 0; }
    }

    public float LifeforceTransferPerTurn
    {
        get { return 0; }
    }


    #endregion
}
