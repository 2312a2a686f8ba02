/*
 * Adapts a ShipDesign, and optionally one built Ship, into the values that ship panels and
 * tooltips read: stat strings, combat figures, costs, upkeep, prerequisites and titles. Most
 * getters read the live Ship when one is set and otherwise the design's template ship
 * (ShipDesign.Ship); the first constructor sets Ship to that template, so both paths often read
 * the same object. Stat properties named after a ShipStat* constant plus "Property" are reached by
 * reflection through GetStatValue. Slot wrappers are built lazily and thrown away by
 * ResetShipDesign and SetGuiHull, so the next read rebuilds them from the new layout.
 * ReleaseShipDesign disposes the design and leaves ShipDesign null.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion Using Directives

public class GuiShipDesign : GuiWrapper, IGuiConstructible, IShipInfoProvider, IShipResourceTransferInfoProvider, IPropertiesProvider, IComparable,
                             IComparable<GuiShipDesign>, IPoliticalImpactProvider, IEmpirePointGainProvider, IRangeEfficiencyProvider, IFailureInfosProvider,
                             IGuiCategoryProvider, IDescriptorEffectProviderExtended, ICostProvider, IFinalCostsProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider,
                             IDescriptorEffectInQueueProvider, IUpkeepProvider, IDescriptorEffectProvider
{
    #region Constants and Read-Only Fields

    /// <summary>
    /// The ShipStat* names are stat keys for GetStatValue, which appends "Property" to find the
    /// matching getter; for example ShipStatHealth resolves to ShipStatHealthProperty. Renaming a
    /// getter without its key breaks that lookup.
    /// </summary>
    public static readonly StaticString ShipStatBonus1 = "ShipStatBonus1";

    public static readonly StaticString ShipStatBonus2 = "ShipStatBonus2";

    public static readonly StaticString ShipStatCommandPoints = "ShipStatCommandPoints";

    public static readonly StaticString ShipStatDefensiveMilitaryPower = "ShipStatDefensiveMilitaryPower";

    public static readonly StaticString ShipStatHealth = "ShipStatHealth";

    public static readonly StaticString ShipStatHull = "ShipStatHull";

    public static readonly StaticString ShipStatManpower = "ShipStatManpower";

    public static readonly StaticString ShipStatMaximumManpower = "ShipStatMaximumManpower";

    public static readonly StaticString ShipStatMaximumMovement = "ShipStatMaximumMovement";

    public static readonly StaticString ShipStatMovement = "ShipStatMovement";

    public static readonly StaticString ShipStatName = "ShipStatName";

    public static readonly StaticString ShipStatOffensiveMilitaryPower = "ShipStatOffensiveMilitaryPower";

    public static readonly StaticString ShipStatRole = "ShipStatRole";

    public static readonly StaticString ShipStatSize = "ShipStatSize";

    /// <summary>
    /// The ReadOnly*DescriptorType values are descriptor types looked up on the design's template
    /// ship to find its role, size and the two stat bonus descriptors.
    /// </summary>
    public static readonly StaticString ReadOnlyShipRoleDescriptorType = "ShipRole";

    public static readonly StaticString ReadOnlyShipSizeDescriptorType = "ShipSize";

    public static readonly StaticString ReadOnlyShipStatBonus1DescriptorType = "ShipStatBonus1";

    public static readonly StaticString ReadOnlyShipStatBonus2DescriptorType = "ShipStatBonus2";

    /// <summary>
    /// Tag checked by IsIndestructible on the design's tag set.
    /// </summary>
    public static readonly StaticString TagIndestructible = "Indestructible";

    #endregion Constants and Read-Only Fields

    #region Fields

    /// <summary>
    /// Backing cache for GuiSlots; null means "not built yet" and is also the state that
    /// ResetShipDesign and SetGuiHull return it to.
    /// </summary>
    private List<GuiSlot> privateGuiSlots;

    #endregion Fields

    #region Constructors and Destructors

    /// <summary>
    /// Wraps a design that has no built ship of its own, so Ship starts as the design's template
    /// ship and later getters take their "live ship" branch on that template.
    /// </summary>
    public GuiShipDesign(ShipDesign shipDesign)
        : base(shipDesign.Name)
    {
        this.ShipDesign = shipDesign;
        this.Ship = this.ShipDesign.Ship;
        FailureInfos = new List<FailureInfo>();
    }

    /// <summary>
    /// Wraps a built ship; the design is taken from the ship, so Ship and ShipDesign.Ship may be
    /// different objects.
    /// </summary>
    public GuiShipDesign(Ship ship)
        : base(ship.ShipDesign.Name)
    {
        this.ShipDesign = ship.ShipDesign;
        this.Ship = ship;
        FailureInfos = new List<FailureInfo>();
    }

    #endregion Constructors and Destructors

    #region Public Properties

    public ShipDesign ShipDesign { get; private set; }

    /// <summary>
    /// Publicly settable, so the ship shown can be swapped without rebuilding the wrapper; getters
    /// that check Ship for null fall back to the template ship when it is cleared.
    /// </summary>
    public Ship Ship { get; set; }

    /// <summary>
    /// Asks the wrapper provider service for the hull wrapper on each read; null while the design
    /// has no hull.
    /// </summary>
    public GuiHull GuiHull
    {
        get
        {
            if (this.ShipDesign.Hull != null)
            {
                return Gui.GuiWrapperProviderService.GetGuiHull(this.ShipDesign.Hull);
            }
            return null;
        }
    }

    /// <summary>
    /// Built on first read with one GuiSlot per layout slot, each bound to the template ship, and
    /// then reused. It stays null and is retried on each read while the design has no layout or no
    /// slot list.
    /// </summary>
    public List<GuiSlot> GuiSlots
    {
        get
        {
            if (this.privateGuiSlots == null && this.ShipDesign.Layout != null && this.ShipDesign.Layout.Slots != null)
            {
                this.privateGuiSlots = new List<GuiSlot>();
                for (int i = 0; i < this.ShipDesign.Layout.Slots.Count; i++)
                {
                    this.privateGuiSlots.Add(new GuiSlot(this.ShipDesign.Ship, this.ShipDesign.Layout.Slots[i]));
                }
            }
            return this.privateGuiSlots;
        }

        private set
        {
            this.privateGuiSlots = value;
        }
    }

    /// <summary>
    /// Also the sort key used by CompareTo.
    /// </summary>
    public uint Model
    {
        get
        {
            return this.ShipDesign.Model;
        }
    }

    #endregion Public Properties

    #region IGuiConstructible implementation

    public override string Title
    {
        get
        {
            return this.ShipDesign.LocalizedName;
        }
    }

    #endregion IGuiConstructible implementation

    #region IGuiCategoryProvider implementation

    public override string Category
    {
        get
        {
            return "CategoryShipDesign";
        }
    }

    public override string SubCategory
    {
        get
        {
            return string.Empty;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "ShipDesign";
        }
    }

    #endregion IGuiCategoryProvider implementation

    #region IDescriptorEffectProviderBase implementation

    public Cyrotor.Tags IgnoreContextTags
    {
        get
        {
            return this.ShipDesign.IgnoreContextTags;
        }
    }

    #endregion IDescriptorEffectProviderBase implementation

    #region IDescriptorEffectProviderExtended implementation

    public virtual StaticString DefaultClass { get; protected set; }

    #endregion IDescriptorEffectProviderExtended implementation

    #region IConstructibleElement Interface

    /// <summary>
    /// The wrapped design serves as the constructible, which ImpactedPoliticsName and the cost
    /// methods rely on.
    /// </summary>
    public IConstructible Constructible
    {
        get
        {
            return this.ShipDesign;
        }
    }

    public Construction Construction { get; set; }

    #endregion IConstructibleElement Interface

    #region ICostProvider Interface

    public ICost[] Costs
    {
        get
        {
            if (this.ShipDesign != null)
            {
                return this.ShipDesign.Costs;
            }
            return this.ShipDesign.Costs;
        }
    }

    public IStock[] CurrentStocks
    {
        get
        {
            if (this.ShipDesign != null)
            {
                return this.ShipDesign.CurrentStocks;
            }
            return this.ShipDesign.CurrentStocks;
        }
    }

    public CostReduction[] CostReductions
    {
        get
        {
            if (this.ShipDesign != null)
            {
                return this.ShipDesign.CostReductions;
            }
            return this.ShipDesign.CostReductions;
        }
    }

    public float BuyoutCostModifier
    {
        get
        {
            if (this.ShipDesign != null)
            {
                return this.ShipDesign.BuyoutCostModifier;
            }
            return this.ShipDesign.BuyoutCostModifier;
        }
    }

    #endregion ICostProvider Interface

    #region IPrerequisiteProvider Implementation

    public Prerequisite[] Prerequisites
    {
        get
        {
            return this.ShipDesign.Prerequisites;
        }
    }

    #endregion IPrerequisiteProvider Implementation

    #region IMetaPrerequisiteProvider Implementation

    public MetaPrerequisite[] MetaPrerequisites
    {
        get
        {
            return this.ShipDesign.MetaPrerequisites;
        }
    }

    #endregion IMetaPrerequisiteProvider Implementation

    #region IDescriptorEffectInQueueProvider Implementation

    public StaticString DefaultClassInQueue
    {
        get
        {
            return this.ShipDesign.DefaultClassInQueue;
        }
    }

    #endregion IDescriptorEffectInQueueProvider Implementation

    #region IUpkeepProvider Implementation

    /// <summary>
    /// Shows "-" when there are no upkeep values, otherwise only the money upkeep entry followed by
    /// a colour markup token; a missing key leaves the value at 0.
    /// </summary>
    public string Upkeep
    {
        get
        {
            Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
            if (upkeepValues == null || upkeepValues.Count == 0) {
                return "-";
            }
            float value = 0f;
            upkeepValues.TryGetValue(SimulationProperties.StarSystem.SystemMoneyUpkeep, out value);
            return value.ToString(0) + " [upkeepColored]";
        }
    }

    /// <summary>
    /// Sums every entry of UpkeepValues; as that map holds a single money entry, the total equals
    /// the garrison money upkeep of the ship.
    /// </summary>
    public float UpkeepTotalValue
    {
        get
        {
            float upkeepTotal = 0f;
            Dictionary<StaticString, float> values = this.UpkeepValues;
            foreach (KeyValuePair<StaticString, float> keyValuePair in values)
            {
                upkeepTotal += keyValuePair.Value;
            }
            return upkeepTotal;
        }
    }

    /// <summary>
    /// Builds a new one-entry map on each read, storing the ship's garrison money upkeep under the
    /// star system money upkeep key so that callers can treat ship and system upkeep alike.
    /// </summary>
    public Dictionary<StaticString, float> UpkeepValues
    {
        get
        {
            var dictionary = new Dictionary<StaticString, float>(1);
            StaticString key = SimulationProperties.StarSystem.SystemMoneyUpkeep;
            dictionary.Add(key, this.Ship.GetPropertyValue(SimulationProperties.Ship.GarrisonMoneyUpkeep));
            return dictionary;
        }
    }

    #endregion IUpkeepProvider Implementation

    #region IShipInformationProvider Interface

    /// <summary>
    /// Asserts that a design and a role exist before reading the role name.
    /// </summary>
    public StaticString Role
    {
        get
        {
            Game.AssertNotNull(this.ShipDesign);
            Game.AssertNotNull(this.ShipDesign.Role);
            return this.ShipDesign.Role.Name;
        }
    }

    /// <summary>
    /// Resolved from the template ship's descriptor of the ship size type, not from the live Ship.
    /// </summary>
    public StaticString Size
    {
        get
        {
            return this.ShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipSizeDescriptorType);
        }
    }

    /// <summary>
    /// A design has no level or experience, so these report empty level, zero experience and a next
    /// level of 1 (a non-zero denominator for progress ratios).
    /// </summary>
    public StaticString Level
    {
        get
        {
            return StaticString.Empty;
        }
    }

    public float CurrentExperience
    {
        get
        {
            return 0f;
        }
    }

    public float NextLevelExperience
    {
        get
        {
            return 1f;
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
    /// Returns -1 for any role other than exploration so callers can tell "no probes" from an empty
    /// stock; otherwise reads the live ship's stock, or the template's when Ship is null.
    /// </summary>
    public float CurrentProbeStock
    {
        get
        {
            if (this.ShipDesign.Role.Name == GarrisonsLabelButton.ShipRoleExploration)
            {
                if (this.Ship != null)
                {
                    var current = this.Ship.GetPropertyValue(SimulationProperties.Ship.ShipProbeStock);
                    return current;
                }
                else
                {
                    var designProbeStock = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShipProbeStock);
                    return designProbeStock;
                }
            }

            return -1;
        }
    }

    /// <summary>
    /// Returns -1 both for non-exploration roles and when the maximum found is 0 or below.
    /// </summary>
    public float MaximumProbeStock
    {
        get
        {
            if (this.ShipDesign.Role.Name == GarrisonsLabelButton.ShipRoleExploration)
            {
                if (this.Ship != null)
                {
                    var max = this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
                    if (max > 0)
                    {
                        return max;
                    }
                }
                else
                {
                    var designMax = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
                    if (designMax > 0)
                    {
                        return designMax;
                    }
                }
            }

            return -1;
        }
    }

    /// <summary>
    /// Same rules as MaximumProbeStock, but gives an empty string instead of -1 and the formatted
    /// maximum otherwise.
    /// </summary>
    public string ExpeditionPower
    {
        get
        {
            if (this.ShipDesign.Role.Name == GarrisonsLabelButton.ShipRoleExploration)
            {
                if (this.Ship != null)
                {
                    var max = this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
                    if (max > 0)
                    {
                        return max.ToString(0);
                    }
                }
                else
                {
                    var designMax = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipProbeStock);
                    if (designMax > 0)
                    {
                        return designMax.ToString(0);
                    }
                }
            }

            return string.Empty;
        }
    }

    public string AutomatedShipCargo
    {
        get
        {
            return string.Empty;
        }
    }

    public bool IsMercenary
    {
        get
        {
            return false;
        }
    }

    #endregion IShipInformationProvider Interface

    #region IShipInfoProvider Interface

    /// <summary>
    /// Passing a null label makes GetFullTitle skip truncation, so the name keeps any revision
    /// suffix.
    /// </summary>
    public string ShipStatNameProperty
    {
        get
        {
            return GetFullTitle(null);
        }
    }

    public string ShipStatHullProperty
    {
        get
        {
            // Shows the literal "<null>" when no hull is set.
            return this.ShipDesign.Hull != null ? Gui.GetTitle(this.ShipDesign.Hull.Name) : "<null>";
        }
    }

    public string ShipStatRoleProperty
    {
        get
        {
            return Gui.GetTitle(this.ShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipRoleDescriptorType));
        }
    }

    /// <summary>
    /// True only when the template ship carries a role descriptor; ShipStatRoleProperty and its
    /// tooltip do not check this themselves.
    /// </summary>
    public bool HasShipStatRole
    {
        get
        {
            return (this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipRoleDescriptorType) != null);
        }
    }

    public string ShipStatRoleTooltip
    {
        get
        {
            return Gui.GetDescription(this.ShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipRoleDescriptorType));
        }
    }

    public string ShipStatSizeProperty
    {
        get
        {
            return Gui.GetTitle(this.ShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipSizeDescriptorType));
        }
    }

    public string ShipStatSizeTooltip
    {
        get
        {
            return Gui.GetDescription(this.ShipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipSizeDescriptorType));
        }
    }

    public bool HasShipStatBonus1
    {
        get
        {
            return (this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus1DescriptorType) != null);
        }
    }

    public string ShipStatBonus1Property
    {
        get
        {
            SimulationDescriptor descriptor = this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus1DescriptorType);
            if (descriptor != null)
            {
                return Gui.GetTitle(descriptor.Name);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Without a bonus descriptor, the tooltip falls back to the description keyed by the
    /// descriptor type name itself.
    /// </summary>
    public string ShipStatBonus1Tooltip
    {
        get
        {
            SimulationDescriptor descriptor = this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus1DescriptorType);
            if (descriptor != null)
            {
                return Gui.GetDescription(descriptor.Name);
            }
            return Gui.GetDescription(GuiShipDesign.ReadOnlyShipStatBonus1DescriptorType);
        }
    }

    public bool HasShipStatBonus2
    {
        get
        {
            return (this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus2DescriptorType) != null);
        }
    }

    public string ShipStatBonus2Property
    {
        get
        {
            SimulationDescriptor descriptor = this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus2DescriptorType);
            if (descriptor != null)
            {
                return Gui.GetTitle(descriptor.Name);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Same fallback as the first bonus tooltip, using the second bonus type name.
    /// </summary>
    public string ShipStatBonus2Tooltip
    {
        get
        {
            SimulationDescriptor descriptor = this.ShipDesign.Ship.GetDescriptorFromType(GuiShipDesign.ReadOnlyShipStatBonus2DescriptorType);
            if (descriptor != null)
            {
                return Gui.GetDescription(descriptor.Name);
            }
            return Gui.GetDescription(GuiShipDesign.ReadOnlyShipStatBonus2DescriptorType);
        }
    }

    /// <summary>
    /// A live ship prints "current/maximum" health, for example "80/120"; without one only the
    /// template's maximum is shown.
    /// </summary>
    public string ShipStatHealthProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return string.Format(
                    "{0}/{1}", 
                    this.Ship.GetPropertyValue(SimulationProperties.Ship.Health).ToString(0), 
                    this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth).ToString(0));
            }
            else
            {
                return string.Format(this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth).ToString(0));
            }
        }
    }

    /// <summary>
    /// Always reads the template ship, so it ignores damage or bonuses on a live ship.
    /// </summary>
    public string ShipStatMaximumHealthProperty
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumHealth).ToString(0);
        }
    }

    public string ShipStatOffensiveMilitaryPowerProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return this.Ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower).ToString(0);
            }
            else
            {
                return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower).ToString(0);
            }
        }
    }

    public string ShipStatDefensiveMilitaryPowerProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return this.Ship.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower).ToString(0);
            }
            else
            {
                return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower).ToString(0);
            }
        }
    }

    /// <summary>
    /// Vision range is read only from the template ship.
    /// </summary>
    public string ShipStatVisionRangeProperty
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.VisionRange).ToString(0);
        }
    }

    /// <summary>
    /// A live ship prints "remaining/maximum" movement; without one only the template's movement
    /// value is shown.
    /// </summary>
    public string ShipStatMovementProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return string.Format(
                    "{0}/{1}", 
                    this.Ship.GetPropertyValue(SimulationProperties.Ship.Movement).ToString(0), 
                    this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumMovement).ToString(0));
            }
            else
            {
                return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.Movement).ToString(0);
            }
        }
    }

    public string ShipStatMaximumMovementProperty
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.Movement).ToString(0);
        }
    }

    /// <summary>
    /// "-" marks ships with no manpower capacity. For a built ship the current and maximum crew
    /// are printed as "{0}/{1}" (a bare design's template ship prints its maximum twice), followed
    /// by the refill rate, which ToString(0, true) formats with an explicit sign.
    /// </summary>
    public string ShipStatManpowerProperty
    {
        get
        {
            if (this.Ship != null)
            {
                var max = this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
                if (max <= 0)
                {
                    return "-";
                }

                else
                {
                    // When Ship is the template itself (the design-only case) the maximum is
                    // printed in place of the current stock, since a template has no real crew
                    // stock.
                    return string.Format(
                        "{0}/{1} ({2})", 
                        ((this.Ship != this.ShipDesign.Ship) ? this.Ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock) : max).ToString(0), 
                        max.ToString(0), 
                        this.Ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerRefillRate).ToString(0, true));
                }
            }
            else
            {
                var max = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
                if (max <= 0)
                {
                    return "-";
                }
                else
                {
                    return max.ToString(0);
                }
            }
        }
    }

    /// <summary>
    /// Template-based variant of the manpower stat, with "-" for zero or negative capacity.
    /// </summary>
    public string ShipStatMaximumManpowerProperty
    {
        get
        {
            var max = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
            if (max <= 0)
            {
                return "-";
            }
            else
            {
                return max.ToString(0);
            }
        }
    }

    /// <summary>
    /// Shows the range from 0 up to the maximum crew, for example "0 - 50".
    /// </summary>
    public string ShipStatManpowerOptionalCostProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return string.Format("0 - {0}", this.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower).ToString(0));
            }
            else
            {
                return string.Format("0 - {0}", this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower).ToString(0));
            }
        }
    }

    public string ShipStatCommandPointsProperty
    {
        get
        {
            if (this.Ship != null)
            {
                return this.Ship.GetPropertyValue(SimulationProperties.Ship.CommandPoints).ToString(0);
            }
            else
            {
                return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.CommandPoints).ToString(0);
            }
        }
    }

    /// <summary>
    /// The combat figures from here to DPSAtShortRange come straight from the template ship, so
    /// they describe the design and not a damaged or buffed live ship.
    /// </summary>
    public float KineticPower
    {
        get
        {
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
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.FighterUnitsCount);
        }
    }

    public float BomberUnitsCount
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.BomberUnitsCount);
        }
    }

    public float HealthBonus
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShipHealth);
        }
    }

    /// <summary>
    /// Share of incoming damage the plating absorbs relative to hull weakness; for example an
    /// absorption of 30 and a weakness of 10 give 30 / 40 = 0.75.
    /// </summary>
    public float PlatingAbsorption
    {
        get
        {
            float hullPlatingAbsorption = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullPlatingAbsorption);
            float hullWeakness = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
            return hullPlatingAbsorption / (hullPlatingAbsorption + hullWeakness);
        }
    }

    public float ShieldCapacity
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.Shield);
        }
    }

    /// <summary>
    /// Same ratio as PlatingAbsorption using shield absorption; 20 against a weakness of 20 gives
    /// 0.5.
    /// </summary>
    public float ShieldAbsorption
    {
        get
        {
            float shieldAbsorption = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.ShieldAbsorption);
            float hullWeaknessValue = this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.HullWeakness);
            return shieldAbsorption / (shieldAbsorption + hullWeaknessValue);
        }
    }

    public float DPSAtLongRange
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondLong);
        }
    }

    public float DPSAtMediumRange
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondMedium);
        }
    }

    public float DPSAtShortRange
    {
        get
        {
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.DamagePerSecondShort);
        }
    }

    /// <summary>
    /// Reports 0 when the design carries no mining probe stock (at most float.Epsilon), so a
    /// leftover multiplier on a ship with no mining probes is not shown.
    /// </summary>
    public float MiningProbeDepositValueMultiplier
    {
        get
        {
            if (this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Fleet.MaximumShipMiningProbeStock) <= float.Epsilon)
            {
                return 0f;
            }
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Fleet.MiningProbeDepositValueMultiplier);
        }
    }

    /// <summary>
    /// Same zero-stock guard as MiningProbeDepositValueMultiplier.
    /// </summary>
    public float MiningProbePlanetStatsMultiplier
    {
        get
        {
            if (this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Fleet.MaximumShipMiningProbeStock) <= float.Epsilon)
            {
                return 0f;
            }
            return this.ShipDesign.Ship.GetPropertyValue(SimulationProperties.Fleet.MiningProbePlanetStatsMultiplier);
        }
    }

    /// <summary>
    /// Picks the empire in order: the live ship's empire, then the design's empire, then the
    /// player's empire, and computes the live or template ship's maximum for it.
    /// </summary>
    public float MaximumLifeforceTransferPerTurn
    {
        get
        {
            if (this.Ship != null && this.Ship.Empire != null)
            {
                return this.Ship.GetMaximumLifeforcePerTurn(this.Ship.Empire);
            }
            else if (this.ShipDesign.Empire != null)
            {
                return this.ShipDesign.Ship.GetMaximumLifeforcePerTurn(this.ShipDesign.Empire);
            }
            else
            {
                return this.ShipDesign.Ship.GetMaximumLifeforcePerTurn(Gui.PlayerEmpire);
            }
        }
    }

    public float LifeforceTransferPerTurn
    {
        get
        {
            return 0f;
        }
    }

    #endregion IShipInfoProvider Interface

    #region IPoliticalImpactProvider Implementation

    /// <summary>
    /// Chooses the politics of the political event definition with the highest Power. The
    /// comparison is strict, so ties keep the earlier one (powers 2, 5, 5 select the first 5), and
    /// a list whose powers are all 0 or below returns StaticString.Empty.
    /// </summary>
    public StaticString ImpactedPoliticsName
    {
        get
        {
            StaticString result = StaticString.Empty;
            // The design itself is cast to the population event provider, so this assumes
            // ShipDesign implements that interface.
            IEnumerable<PopulationEventDefinition> populationEventDefinitions = ((IPopulationEventDefinitionProvider)this.Constructible).PopulationEventDefinitions;
            if (populationEventDefinitions != null)
            {
                float highestPower = 0f;
                foreach (PopulationEventDefinition populationEventDefinition in populationEventDefinitions)
                {
                    PopulationPoliticalEventDefinition populationPoliticalEventDefinition =
                        (populationEventDefinition as PopulationPoliticalEventDefinition);

                    if (populationPoliticalEventDefinition == null) {
                        continue;
                    }

                    if (populationPoliticalEventDefinition.Power > highestPower) {
                        highestPower = populationPoliticalEventDefinition.Power;
                        result = populationPoliticalEventDefinition.PoliticsDefinition.Name;
                    }
                }
            }
            return result;
        }
    }

    #endregion IPoliticalImpactProvider Implementation

    #region IFailureInfosProvider Inteface

    /// <summary>
    /// Created empty by both constructors; filled and read by callers outside this class.
    /// </summary>
    public List<FailureInfo> FailureInfos { get; set; }

    #endregion IFailureInfosProvider Inteface

    #region Public Methods

    public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.ShipDesign.GetDescriptors();
    }

    public IEnumerable<SimulationDescriptor> GetDescriptorsInQueue()
    {
        return this.ShipDesign.GetDescriptorsInQueue();
    }

    /// <summary>
    /// Looks up the public property named statName + "Property" by reflection and returns its
    /// value; the ShipStat* getters all return strings. A float is passed through Gui.FormatAmount
    /// only when formatHighAmount is set.
    /// </summary>
    public string GetStatValue(StaticString statName, bool formatHighAmount = false)
    {
        System.Reflection.PropertyInfo pi = this.GetType().GetProperty(statName + "Property");
        object value = pi.GetValue(this, null);
        if (value is float && formatHighAmount)
        {
            return Gui.FormatAmount((float)value);
        }
        return (string)value;
    }

    #endregion Public Methods

    #region Methods

    /// <summary>
    /// The image comes from the hull GUI element name, so designs sharing a hull share an image.
    /// </summary>
    public override Texture2D GetImage(StaticString size)
    {
        return Gui.GetTexture(this.ShipDesign.HullGuiElementName, size);
    }

    public bool HasFakeMilitaryPower
    {
        get { return false; }
    }

    public bool HasFakeHealth
    {
        get { return false; }
    }

    public bool ShowIsKamikaze
    {
        get { return false; }
    }

    public bool ShowHonorFleetBonuses
    {
        get { return false; }
    }

    /// <summary>
    /// True for a design tagged Indestructible, for any mothership design, and for the super
    /// colonizer role; every other design is destructible.
    /// </summary>
    public bool IsIndestructible
    {
        get
        {
            if (this.ShipDesign.Tags.Contains(GuiShipDesign.TagIndestructible))
            {
                return true;
            }

            if (this.ShipDesign.IsMothershipDesign)
            {
                return true;
            }

            if (this.ShipDesign.Role.Name == GarrisonsLabelButton.ShipRoleSuperColonizer)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Reset each slot wrapper and drop the cache before the design reloads from the base design;
    /// reading GuiSlots in the check builds the list first if it was still null, and setting it to
    /// null makes the next read rebuild it from the new layout.
    /// </summary>
    public void ResetShipDesign(ShipDesign baseShipDesign)
    {
        if (this.GuiSlots != null)
        {
            this.GuiSlots.ForEach(guiSlot => guiSlot.Reset());
            this.GuiSlots.Clear();
            this.GuiSlots = null;
        }
        this.ShipDesign.ResetShipDesign(baseShipDesign);
    }

    /// <summary>
    /// Slot wrappers are discarded first for the same reason as in ResetShipDesign, since a new
    /// hull brings a new layout; a null hull clears the design's hull.
    /// </summary>
    public void SetGuiHull(GuiHull guiHull)
    {
        if (this.GuiSlots != null)
        {
            this.GuiSlots.ForEach(guiSlot => guiSlot.Reset());
            this.GuiSlots.Clear();
            this.GuiSlots = null;
        }
        if (guiHull != null)
        {
            this.ShipDesign.SetHull(guiHull.HullDefinition);
        }
        else
        {
            this.ShipDesign.SetHull(null);
        }
    }

    /// <summary>
    /// Disposes the design and clears the reference; a second call finds it null and does nothing.
    /// </summary>
    public void ReleaseShipDesign()
    {
        if (this.ShipDesign != null)
        {
            this.ShipDesign.Dispose();
            this.ShipDesign = null;
        }
    }

    #endregion Methods

    #region IComparable

    /// <summary>
    /// Casts to GuiShipDesign, so passing any other type throws an InvalidCastException.
    /// </summary>
    public int CompareTo(object obj)
    {
        return this.CompareTo((GuiShipDesign)obj);
    }

    #endregion IComparable

    #region IComparable<GuiShipDesign>

    /// <summary>
    /// Orders designs by their model number, ascending.
    /// </summary>
    public int CompareTo(GuiShipDesign other)
    {
        return this.ShipDesign.Model.CompareTo(other.ShipDesign.Model);
    }

    #endregion IComparable<GuiShipDesign>

    #region IPropertiesProvider Span

    /// <summary>
    /// Reads from the live ship first, then from the template ship, and returns 0 when neither
    /// exists, which keeps working after ReleaseShipDesign.
    /// </summary>
    public float GetPropertyValue(StaticString propertyName)
    {
        if (this.Ship != null)
        {
            return this.Ship.GetPropertyValue(propertyName);
        }

        if (this.ShipDesign != null && this.ShipDesign.Ship != null)
        {
            return this.ShipDesign.Ship.GetPropertyValue(propertyName);
        }

        return 0f;
    }

    #endregion IPropertiesProvider Span

    #region Public methods

    /// <summary>
    /// A revision above 1 is appended after a space, so "Scout" at revision 3 becomes "Scout 3";
    /// revision 1 or below shows the bare name. With a label and no word wrap the title is
    /// truncated to fit the label, keeping the revision as a suffix when there is one.
    /// </summary>
    public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
    {
        string title = this.Title;
        string result = title;

        if (wordWrap || label == null)
        {
            if (this.ShipDesign.DisplayedRevision > 1)
            {
                result = title + " " + this.ShipDesign.DisplayedRevision;
            }
        }
        else if(this.ShipDesign.DisplayedRevision > 1)
        {
            string suffix = this.ShipDesign.DisplayedRevision.ToString();
            AgeUtils.TruncateStringWithSuffix(title, suffix, label, out result);
        }
        else 
        {
            AgeUtils.TruncateString(title, label, ref result);
        }

        return result;
    }

    #endregion

    #region ICostProvider Implementation

    public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        return Gui.MergeAndFormatCosts(this.ShipDesign, costResolutionContext);
    }

    #endregion

    #region IEmpirePointGainProvider implementation

    /// <summary>
    /// Adds up only the system production costs, each resolved through the treasury for the given
    /// context; other resources are ignored and no costs gives 0.
    /// </summary>
    public float GetIndustryCost(ICostResolutionContext context)
    {
        float cost = 0f;
        if (this.Constructible.Costs != null)
        {
            for (int i = 0; i < this.Constructible.Costs.Length; i++)
            {
                if (this.Constructible.Costs[i].ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
                {
                    cost += DepartmentOfTheTreasury.GetProductionCost(context, this.Constructible.Costs[i]);
                }
            }
        }

        return cost;
    }

    /// <summary>
    /// Each cost is first resolved with bonuses, then converted with the empire point converter; a
    /// cost whose resource cannot be converted adds nothing to the total.
    /// </summary>
    public float GetEmpirePointGain(ICostResolutionContext costResolutionContext) {
        float result = 0f;
        if (this.Constructible.Costs != null) {
            for (int i = 0; i < this.Constructible.Costs.Length; i++) {
                float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, this.Constructible, this.Constructible.Costs[i]);
                float ep;
                if (DepartmentOfTheTreasury.TryConvertCostTo(DepartmentOfTheTreasury.EmpirePointGainOnConstructionConverterName, this.Constructible.Costs[i].ResourceName, productionCost, costResolutionContext, out ep)) {
                    result += ep;
                }
            }
        }

        return result;
    }

    public string GetEmpirePointGainString(ICostResolutionContext costResolutionContext)
    {
        float empirePointGain = this.GetEmpirePointGain(costResolutionContext);
        // Rounded to a whole number and prefixed with "+", for example 12.6 becomes "+13" followed
        // by the colour markup token.
        return "+" + Mathf.RoundToInt(empirePointGain) + " [prestigeColored]";
    }

    #endregion

    #region IRangeEfficiencyProvider

    /// <summary>
    /// Range efficiencies are computed from the template ship, the same input GuiShip uses.
    /// </summary>
    public Dictionary<StaticString, float> GetRangeEfficiencies()
    {
        return GuiShip.ComputeRangeEfficiencies(this.ShipDesign.Ship);
    }

    #endregion // IRangeEfficiencyProvider
}
