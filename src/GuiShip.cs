/*
 * Adapts a simulation Ship into GUI-facing data for tooltips and stat panels: names, role, stats,
 * upkeep, lock states and range efficiencies. Most values are read live from ship properties on
 * each access. The Title, Role and GetImage members show the camouflaged design to anyone other
 * than the owner. Foreign, non-allied viewers see health and military power scaled by the ship's
 * shown multipliers. The owner instead gets HasFake* flags telling them that others see scaled
 * values. The service lookups, the camouflaged design and the upkeep dictionary are resolved
 * lazily and then cached on the instance.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GuiShip : GuiWrapper, IShipInfoProvider, IShipResourceTransferInfoProvider, IPropertiesProvider, IUpkeepProvider, IRangeEfficiencyProvider
{
	public GuiShip(Ship ship)
		: base(ship.Name)
	{
		this.Ship = ship;
	}

	public Ship Ship { get; private set; }

	public ShipDesign ShipDesign
	{
		get
		{
			if (this.Ship != null)
			{
				return this.Ship.ShipDesign;
			}

			return null;
		}
	}

	/// <summary>
	/// This is filled on first access and kept from then on, so later changes to the ship's
	/// camouflage design are not picked up by this wrapper.
	/// </summary>
	private ShipDesign camouflagedDesign;
	public ShipDesign CamouflagedShipDesign
	{
		get
		{
			if (this.camouflagedDesign == null)
			{
				IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
				Game.AssertNotNull(piratesManagementService);
				this.camouflagedDesign = piratesManagementService.GetCamouflagedDesign(this.Ship);
			}
			return this.camouflagedDesign;
		}
	}

	public virtual GameEntityGUID GUID
	{
		get
		{
			if (this.Ship != null)
			{
				return this.Ship.GUID;
			}

			return GameEntityGUID.Zero;
		}
	}

	public Empire Empire
	{
		get
		{
			if (this.Ship != null)
			{
				return this.Ship.Empire;
			}

			return null;
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryShip";
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "Ship";
		}
	}

	private static readonly StaticString ReadOnlyShipStateLockedInGarrisonFromDamageTag = "ShipStateLockedInGarrisonFromDamage";

	private static readonly StaticString ReadOnlyShipStateLockedInGarrisonFromColonizationTag = "ShipStateLockedInGarrisonFromColonization";

	public bool IsPlayerOwner
	{
		get
		{
			// The service is looked up once and cached in the field that is declared at the bottom
			// of the class.
			if (this.playerControllerRepositoryService == null)
			{
				this.playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
				Gui.AssertNotNull(this.playerControllerRepositoryService);
			}

			return this.playerControllerRepositoryService.ActivePlayerController.Empire == this.Empire;
		}
	}

	public StaticString Role
	{
		get
		{
			// Other players see the camouflaged design's role, while the owner always sees the
			// real one.
			if (this.IsCamouflaged && !this.IsPlayerOwner)
			{
				return this.CamouflagedShipDesign.Role.Name;
			}
			else
			{
				return this.ShipDesign.Role.Name;
			}

		}
	}

	public StaticString Size
	{
		get
		{
			return this.Ship.GetDescriptorNameFromType(Ship.ShipSizeDescriptorType);
		}
	}

	public StaticString Level
	{
		get
		{
			if (this.Ship.IsAutomated)
			{
				// Automated ships show no level.
				return StaticString.Empty;
			}
			return this.Ship.GetDescriptorNameFromType("ShipLevel");
		}
	}

	public float CurrentExperience
	{
		get
		{
			return this.Ship.GetPropertyValue(SimulationProperties.Ship.Experience);
		}
	}

	public float NextLevelExperience
	{
		get
		{
			return this.Ship.NextLevelRequestedExperience;
		}
	}

	public float ExperiencePerTurn
	{
		get 
		{
			return this.Ship.ExperiencePerTurn;
		}
	}

	public float CurrentProbeStock
	{
		get
		{
			float value = this.Ship.GetPropertyValue(SimulationProperties.Ship.ShipProbeStock);
			return value;
		}
	}

	public float MaximumProbeStock
	{
		get
		{
			float value = this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
			if (value > 0)
			{
				return value;
			}
			// -1 stands for a ship with no positive probe stock capacity.
			return -1;
		}
	}


	public String ExpeditionPower
	{
		get
		{
			// This reads the same property as MaximumProbeStock, but returns an empty string
			// instead of -1 when the value is not positive.
			float value = this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
			if (value > 0)
			{
				return value.ToString(0);
			}
			return String.Empty;
		}
	}

	public string AutomatedShipCargo
	{
		get
		{
			if (this.Ship.IsAutomated)
			{
				float value = this.Ship.GetPropertyValue(SimulationProperties.Ship.AutomatedShipGrowthStock);
				// A positive growth stock takes priority and is shown as a food amount, in which
				// case the onboard population is not listed.
				if (value > 0)
				{
					return string.Format("{0}[foodColored]", value.ToString(0));
				}
				
				string settlerContent = string.Empty;
				// Each population group is rendered as its count and affinity symbol, separated by
				// spaces, for example "3 A 2 B" for two groups. An empty group array gives an
				// empty string.
				for (int i = 0; i < this.Ship.PopulationOnBoard.Length; i++)
				{
					if (!string.IsNullOrEmpty(settlerContent))
					{
						settlerContent += " ";
					}
					TransitingPopulation transitingPopulation = this.Ship.PopulationOnBoard[i];
					settlerContent += string.Format("{0} {1}", transitingPopulation.Count, Gui.GetSymbolString(transitingPopulation.Affinity, false, false));
				}
				return settlerContent;
			}
			return string.Empty;
		}
	}

	public bool IsMercenary
	{
		get
		{
			return this.Ship != null && this.Ship.IsMercenary;
		}
	}

	public bool IsCamouflaged
	{
		get
		{
			return this.Ship != null && this.Ship.IsCamouflaged;
		}
	}

	public string ShipStatHealthProperty
	{
		get
		{
			string value;
			// The per-turn regeneration suffix appears only while the ship is damaged, so a ship
			// at full health shows just "current/max".
			if (this.Health < this.MaximumHealth)
			{
				value = string.Format("{0}/{1}  [blue-gray]{2}/[turn]#REVERT#", this.Health.ToString(0), this.MaximumHealth.ToString(0), this.HealthRegenPercentage.ToString(0, true, true));
			}
			else
			{
				value = string.Format("{0}/{1}", this.Health.ToString(0), this.MaximumHealth.ToString(0));
			}
			return value;
		}
	}

	public string ShipStatManpowerProperty
	{
		get
		{
			// Ships without manpower capacity show "-". This also keeps the regen percentage out
			// of the display.
			if (this.MaximumManpower <= 0f)
			{
				return "-";
			}

			if (this.Manpower < this.MaximumManpower)
			{
				return string.Format("{0}/{1}  [blue-gray]{2}/[turn]#REVERT#", this.Manpower.ToString(0), this.MaximumManpower.ToString(0), this.ManpowerRegenPercentage.ToString(0, true, true));
			}
			return string.Format("{0}/{1}", this.Manpower.ToString(0), this.MaximumManpower.ToString(0));
		}
	}

	public string ShipStatManpowerOptionalCostProperty
	{
		get
		{
			return string.Format("0 - {0}", this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower).ToString(0));
		}
	}

	public string ShipStatMovementProperty
	{
		get
		{
			return string.Format("{0}/{1}", this.Ship.GetPropertyValue(SimulationProperties.Ship.Movement).ToString(0), this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumMovement).ToString(0));
		}
	}

	public string ShipStatCommandPointsProperty
	{
		get
		{
			return this.CommandPoints.ToString();
		}
	}

	public string ShipStatOffensiveMilitaryPowerProperty
	{
		get
		{
			// The raw power is scaled by the viewer-dependent multiplier, so foreign non-allied
			// viewers may see a different number than the owner.
			string value = (this.Ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower) * this.ShownMilitaryPowerMultiplier).ToString(0);
			return value;
		}
	}

	public string ShipStatDefensiveMilitaryPowerProperty
	{
		get
		{
			string value = (this.Ship.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower) * this.ShownMilitaryPowerMultiplier).ToString(0);
			return value;
		}
	}

	public float Health
	{
		get
		{
			// Both values carry the same multiplier, so the current/max ratio seen by any viewer
			// stays the same.
			return this.GetPropertyValue(SimulationProperties.Ship.Health) * this.ShownHealthMultiplier;
		}
	}

	public float MaximumHealth
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.MaximumHealth) * this.ShownHealthMultiplier;
		}
	}

	public float HealthRegenPercentage
	{
		get
		{
			// The flat regeneration is turned into a fraction of the displayed maximum health,
			// with the divisor floored at 1. For example, a ratio of 0.05, a flat amount of 20 and
			// a maximum of 400 give 0.05 + 0.05 = 0.10.
			return this.Ship.HealthRegenerationRatio 
				+ this.Ship.FlatHealthRegeneration / (Math.Max(1f, this.MaximumHealth)); 
		}
	}

	public float Manpower
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
		}
	}

	public float MaximumManpower
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
		}
	}

	public float ManpowerRegenPercentage
	{
		get
		{
			// This is net manpower per turn as a fraction of capacity, for example 10 / 200 =
			// 0.05, and it is 0 when there is no capacity.
			return this.MaximumManpower > 0f ? this.GetPropertyValue(SimulationProperties.Ship.NetShipManpower) / this.MaximumManpower : 0f;
		}
	}

	public int CommandPoints
	{
		get
		{
			return Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Ship.CommandPoints));
		}
	}

	public float KineticPower
	{
		get
		{
			// The damage and absorption values come from the design's ship rather than from this
			// ship instance.
			return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondKinetic);
		}
	}

	public float MissilePower
	{
		get
		{
			return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondMissile);
		}
	}

	public float LaserPower
	{
		get
		{
			return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondLaser);
		}
	}

	public float BeamPower
	{
		get
		{
			return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondBeam);
		}
	}

	public float FighterUnitsCount
	{
		get
		{
			return this.Ship.GetPropertyValue(SimulationProperties.Ship.FighterUnitsCount);
		}
	}

	public float BomberUnitsCount
	{
		get
		{
			return this.Ship.GetPropertyValue(SimulationProperties.Ship.BomberUnitsCount);
		}
	}

	public float PlatingAbsorption
	{
		get
		{
			float hullPlatingAbsorption = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullPlatingAbsorption);
			float hullWeakness = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);

			// The absorption share is plating over plating plus weakness, for example 30 and 10
			// give 0.75. A zero sum gives 0 so that nothing is divided by zero.
			return hullPlatingAbsorption + hullWeakness > 0 ? hullPlatingAbsorption / (hullPlatingAbsorption + hullWeakness) : 0f;
		}
	}

	public float ShieldAbsorption
	{
		get
		{
			float shieldAbsorption = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShieldAbsorption);
			float hullWeakness = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);

			return shieldAbsorption + hullWeakness > 0 ? shieldAbsorption / (shieldAbsorption + hullWeakness) : 0f;
		}
	}

	public float ShownMilitaryPowerMultiplier
	{
		get
		{
			// Own ships, ships with no empire, and allied ships of the player are shown unscaled.
			// Every other viewer gets the ship's multiplier property.
			if (this.Ship == null || this.Ship.Empire == null || this.IsPlayerOwner)
			{
				return 1f;
			}

			IAllianceRepositoryService allianceRepository = Services.GetService<IAllianceRepositoryService>();
			Alliance alliance = allianceRepository.FindAllianceOf(Gui.PlayerEmpire);
			if (alliance != null && alliance.Contains(this.Empire))
			{
				return 1f;
			}
			return this.Ship.GetPropertyValue(SimulationProperties.Ship.ShownMilitaryPowerMultiplier);
		}
	}
	
	public bool HasFakeMilitaryPower
	{
		get
		{
			// Only the owner is told that the displayed value is scaled up, which is the case when
			// the multiplier exceeds 1.
			if (this.Ship == null || this.Ship.Empire == null || !this.IsPlayerOwner)
			{
				return false;
			}
			return this.Ship.GetPropertyValue(SimulationProperties.Ship.ShownMilitaryPowerMultiplier) > 1f;
		}
	}

	public float ShownHealthMultiplier
	{
		get
		{
			if (this.Ship == null || this.Ship.Empire == null || this.IsPlayerOwner)
			{
				return 1f;
			}

			IAllianceRepositoryService allianceRepository = Services.GetService<IAllianceRepositoryService>();
			Alliance alliance = allianceRepository.FindAllianceOf(Gui.PlayerEmpire);
			if (alliance != null && alliance.Contains(this.Empire))
			{
				return 1f;
			}

			return this.Ship.GetPropertyValue(SimulationProperties.Ship.ShownHealthMultiplier);
		}
	}

	public bool HasFakeHealth
	{
		get
		{
			if (this.Ship == null || this.Ship.Empire == null || !this.IsPlayerOwner)
			{
				return false;
			}

			return this.Ship.GetPropertyValue(SimulationProperties.Ship.ShownHealthMultiplier) > 1f;
		}
	}

	public bool ShowIsKamikaze
	{
		get
		{
			// The kamikaze state is revealed only for the player's own ships.
			if (this.Ship == null || this.Ship.Empire == null || this.Ship.Empire != Gui.PlayerEmpire)
			{
				return false;
			}
			
            return this.Ship.IsKamikaze;
		}
	}

	public bool ShowHonorFleetBonuses
	{
		get
		{
			if (this.Ship == null || this.Ship.Garrison == null || this.Ship.Empire == null || this.Ship.Empire != Gui.PlayerEmpire)
			{
				return false;
			}

			// The garrison may not be a Fleet, and in that case no honor bonuses are shown.
			Fleet fleet = this.Ship.Garrison as Fleet;
			return fleet != null ? fleet.HasHonorFleetBonuses : false;
		}
	}

	public override string Title
	{
		get
		{
			if (this.IsCamouflaged && !this.IsPlayerOwner)
			{
				return GetTitle(this.Ship, this.CamouflagedShipDesign);
			}
			else
			{
				return GetTitle(this.Ship, this.ShipDesign);
			}
		}
	}

	public float MaximumLifeforceTransferPerTurn
	{
		get
		{
			if (this.Ship.Empire != null)
			{
				// Ships without an empire fall back to the player empire for the lifeforce limit.
				return this.Ship.GetMaximumLifeforcePerTurn(this.Ship.Empire);
			}
			return this.Ship.GetMaximumLifeforcePerTurn(Gui.PlayerEmpire);
		}
	}

	public float LifeforceTransferPerTurn
	{
		get
		{
			return 0f;
		}
	}

	public string Upkeep
	{
		get
		{
			return string.Format("{0} [upkeepColored]", this.Ship.GarrisonMoneyUpkeep);
		}
	}

	public float UpkeepTotalValue
	{
		get
		{
			return this.Ship.GarrisonMoneyUpkeep;
		}
	}

	private Dictionary<StaticString, float> upkeepValues;
	public Dictionary<StaticString, float> UpkeepValues
	{
		get
		{
			// One dictionary per instance is created on first read with a single money entry. Each
			// read then overwrites that entry with the current upkeep, so callers share the same
			// object.
			if (this.upkeepValues == null)
			{
				this.upkeepValues = new Dictionary<StaticString, float>();
				this.upkeepValues.Add(DepartmentOfTheTreasury.Resources.EmpireMoney, 0f);
			}
			this.upkeepValues[DepartmentOfTheTreasury.Resources.EmpireMoney] = this.Ship.GarrisonMoneyUpkeep;
			return this.upkeepValues;
		}
	}

	public bool IsLockedInGarrisonFromColonization
	{
		get
		{
			// A ship counts as locked for a given reason only when it is locked in garrison and
			// its simulation object also carries that reason's tag.
			return this.Ship != null && this.Ship.IsLockedInGarrison && this.Ship.SimulationObject != null && this.Ship.SimulationObject.Tags.Contains(GuiShip.ReadOnlyShipStateLockedInGarrisonFromColonizationTag);
		}
	}

	public bool IsLockedInGarrisonFromDamage
	{
		get
		{
			return this.Ship != null && this.Ship.IsLockedInGarrison && this.Ship.SimulationObject != null && this.Ship.SimulationObject.Tags.Contains(GuiShip.ReadOnlyShipStateLockedInGarrisonFromDamageTag);
		}
	}

	public bool IsLockedInGarrisonFromSpecialization
	{
		get
		{
			return (this.Ship != null) && this.Ship.IsLockedInGarrison && (this.Ship.SimulationObject != null) && this.Ship.SimulationObject.Tags.Contains(SpecializeJuggernautShipActionDefinition.SpecializingDescriptorName);
		}
	}

	public enum ShipEfficiencyRange
	{
		Long,
		Medium,
		Short,
		Max
	}

	/// <summary>
	/// The static dictionary is shared by all ships. Each ComputeRangeEfficiencies call refills it
	/// and returns it, so a previously returned result is overwritten by the next call.
	/// </summary>
	public static Dictionary<StaticString, float> RangeEfficienciesDictionary = new Dictionary<StaticString, float>();

	private static readonly int MothershipNameDigitModulo = 30;

	public static string GetTitle(Ship ship, ShipDesign design = null)
	{
		if (ship == null)
		{
			return string.Empty;
		}

		// A name set by the user overrides every generated title.
		if (!string.IsNullOrEmpty(ship.UserName))
		{
			return ship.UserName;
		}

		if (ship != null && ship is Mothership)
		{
			var mothership = ship as Mothership;
			// Mothership names cycle through 30 localized entries. For example, instance index 47
			// gives 47 % 30 = 17, which produces the key "%MothershipShipDesignInstance17Title".
			return Gui.Localize("%MothershipShipDesignInstance" + ((long)(ulong)mothership.InstanceIndex % MothershipNameDigitModulo) + "Title");
		}

		// When no design is passed, the ship's own design name is used.
		return design != null ? design.LocalizedName : ship.ShipDesign.LocalizedName;
	}

	public static Dictionary<StaticString, float> ComputeRangeEfficiencies(Ship ship)
	{
		// Null or disposed ships yield null instead of touching the shared dictionary.
		if (ship == null || ship.Disposed)
		{
			return null;
		}

		ship.ComputeRangeEfficiencies(RangeEfficienciesDictionary);
		return RangeEfficienciesDictionary;
	}

	public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		// The flag is true for a null ship or any non-Mothership, and only in those cases does the
		// design revision get appended.
		bool isMothership = this.Ship == null || !(this.Ship is Mothership);

		string title = this.Title;
		string returnValue = title;
		if (wordWrap)
		{
			// With word wrap the revision is simply appended after a space, for example "Title 3".
			// Without it, the title is truncated to fit the label while the revision suffix is
			// kept.
			if (this.ShipDesign.DisplayedRevision > 1 && isMothership)
			{
				returnValue = title + " " + this.ShipDesign.DisplayedRevision;
			}
		}
		else
		{
			if (this.ShipDesign.DisplayedRevision > 1 && isMothership)
			{
				string revisionString = this.ShipDesign.DisplayedRevision.ToString();
				AgeUtils.TruncateStringWithSuffix(title, revisionString, label, out returnValue);
			}
			else
			{
				AgeUtils.TruncateString(title, label, ref returnValue);
			}
		}

		return returnValue;
	}

	public override Texture2D GetImage(StaticString size)
	{
		if (this.IsCamouflaged && !this.IsPlayerOwner)
		{
			return Gui.GetTexture(this.CamouflagedShipDesign.HullGuiElementName, size, null);
		}
		else
		{
			if (this.ShipDesign.IsMothershipDesign)
			{
				var hull = Gui.GetGuiElement(this.ShipDesign.HullGuiElementName);
				// Mothership hulls first try a level-specific texture named after the hull icon
				// plus "Level" and the mothership level, for example "IconLevel3". If no such
				// texture is found, the plain hull texture is used.
				if (hull != null && !string.IsNullOrEmpty(hull.Icons[size]))
				{
					string textureName = hull.Icons[size] + "Level" + this.Ship.GetPropertyValue(SimulationProperties.Mothership.MothershipLevel);

					Texture2D texture = AgeManager.Instance.FindDynamicTexture(textureName, checkUnknownTextureName: true);
					if (texture != null)
					{
						return texture;
					}
				}
			}

			return Gui.GetTexture(this.ShipDesign.HullGuiElementName, size, null);
		}
	}

	public virtual float GetPropertyValue(StaticString propertyName)
	{
		if (this.Ship != null)
		{
			return this.Ship.GetPropertyValue(propertyName);
		}
		
		return 0.0f;
	}

	public string GetStatValue(StaticString statName, bool formatHighAmount = false)
	{
		// Stats are resolved by reflection from the stat name plus "Property". For example,
		// "ShipStatHealth" resolves to ShipStatHealthProperty, and those properties return
		// preformatted strings.
		var info = this.GetType().GetProperty(statName + "Property");
		var value = info.GetValue(this, null);
		
		if (value is float && formatHighAmount)
		{
			return Gui.FormatAmount((float)value, true, false, false);
		}

		return (string)value;
	}

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	public Dictionary<StaticString, float> GetRangeEfficiencies()
	{
		return ComputeRangeEfficiencies(this.Ship);
	}
}
