/*
 * Presents a ship hull definition in the GUI as an unlockable item. Category, size, first
 * available role and weapon list are read straight from the HullDefinition, and two numbers are
 * derived from it: command points from the ship size descriptor, and a module slot multiplier from
 * the size. The hull image follows the player's faction ship skin when a skinned GUI element
 * exists. The cost text is blank for planet colonization hulls when the empire has motherships.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;
using SimulationModifierDescriptors = Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

public class GuiHull : GuiUnlock, IHullInfoProvider, IFinalCostsProvider
{
    public static readonly string TooltipClassName = "ShipHull";
    public static readonly string CategoryHull = "CategoryHull";

    #region Constructors (1)

    public GuiHull(HullDefinition hullDefinition) : base(hullDefinition)
    {
        this.HullDefinition = hullDefinition;
    }

    #endregion Constructors

    #region Properties (9)

    /// <summary>
    /// Gets the Category of the underlying game item.
    /// Used for the tooltip.
    /// </summary>
    /// <returns>a constant string value.</returns>
    public override string Category
    {
        get
        {
            return this.HullDefinition.Category;
        }
    }
    /// <summary>
    /// Gets the localized Category
    /// </summary>
    public override string CategoryTitle
    {
        get
        {
            // The category is first mapped to its title key, then localized.
            return Gui.Localize(Gui.GetTitle(this.Category));
        }
    }
    public override string SubCategory
    {
        get
        {
            return this.HullDefinition.SubCategory;
        }
    }

    /// <summary>
    /// Gets the hull definition; may be null.
    /// </summary>
    public HullDefinition HullDefinition
    {
        get;
        private set;
    }
    /// <summary>
    /// Gets the size token reference i.e. TOKEN_SHIP_SIZE_LARGE, etc.
    /// </summary>
    public StaticString Size
    {
        get
        {
            return this.HullDefinition.Size;
        }
    }

    public StaticString Role
    {
        get
        {
            // Passes null to GetFirstAvailableRole and shows the first role it returns; the result
            // is null when no role is available.
            ShipRoleDefinition shipRoleDefinition = this.HullDefinition.GetFirstAvailableRole(null);
            if (shipRoleDefinition != null)
            {
                return shipRoleDefinition.Name;
            }
            return null;
        }
    }

    public float CommandPoints
    {
        get
        {
            return this.GetCommandPoints();
        }
    }

    public float SlotMultiplier
    {
        get
        {
            return this.GetSlotMultiplier();
        }
    }

    public IEnumerable<StaticString> AvailableWeapons
    {
        get
        {
            // Re-yields the definition's weapons lazily, so callers see only an enumerable and not
            // the definition's collection.
            foreach (StaticString weapon in this.HullDefinition.AvailableWeapons)
            {
                yield return weapon;
            }
        }
    }

    public override string TooltipClass
    {
        get
        {
            return GuiHull.TooltipClassName;
        }
    }

    #endregion Properties

    #region Methods (4)

    /// <summary>
    /// Retrieves the final costs of constructing this hull in a string.
    /// </summary>
    /// <param name="costResolutionContext">The cost resolution context.</param>
    /// <returns>A composed string.</returns>
    public virtual string GetFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        // Empires with motherships get no cost text for hulls in the planet colonization category.
        if (costResolutionContext.Empire.HasMotherships && Category == PlanetColonizationConstructibleElement.ReadOnlyCategory)
        {
            return string.Empty;
        }

        // Costs are formatted for a single unit with no rounding.
        return Gui.FormatCosts(HullDefinition, costResolutionContext, null, null, 1f, null, Gui.Rounding.None);
    }

    public override Texture2D GetImage(StaticString size)
    {
        Empire empire = Gui.PlayerEmpire;
        
        if (empire == null)
        {
            return base.GetImage(size);
        }
        
        // Asks the definition for the GUI element name that matches the player empire's custom
        // ship skin. The base image is kept when there is no player empire, when that name is
        // already the current element, or when no element by that name exists.
        string skinnedName = this.HullDefinition.GetGuiElementName(empire.FactionShipsCustomSkin);
        
        if (skinnedName == this.guiElement.Name)
        {
            return base.GetImage(size);
        }

        GuiElement skinnedGuiElement = Gui.GetGuiElement(skinnedName);
        if (skinnedGuiElement == null)
        {
            return base.GetImage(size);
        }

        return Gui.GetTexture(skinnedGuiElement, size);
    }

    public float GetCommandPoints()
    {
        // Searches only descriptors of the ship size type, and counts only single modifiers that
        // target CommandPoints. The first float value found is returned; a non-float value logs a
        // warning and the search goes on, and 0 means none was found.
        for (int i = 0; i < this.HullDefinition.Descriptors.Length; i++)
        {
            SimulationDescriptor simulationDescriptor = this.HullDefinition.Descriptors[i];
            if (Ship.ShipSizeDescriptorType == simulationDescriptor.Type)
            {
                foreach (SimulationModifierDescriptor current in simulationDescriptor.SimulationModifierDescriptors)
                {
                    if (SimulationProperties.Ship.CommandPoints == current.TargetPropertyName)
                    {
                        SimulationModifierDescriptors.SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = current as SimulationModifierDescriptors.SingleSimulationModifierDescriptor;
                        if (singleSimulationModifierDescriptor != null)
                        {
                            if (singleSimulationModifierDescriptor.IsValueFloat)
                            {
                                return singleSimulationModifierDescriptor.ValueAsFloat;
                            }
                            else
                            {
                                Game.LogWarning("Incompatible Modifier value.");
                            }
                        }
                    }
                }
            }
        }

        return 0;
    }

    public float GetSlotMultiplier()
    {
        // Large hulls use 4 and medium hulls 2. Juggernauts read the empire property named by
        // ModuleCostMultiplierProperty when it is set, otherwise the definition's
        // ModuleCostMultiplier; a multiplier of 1 and every other size fall through to 1. A
        // juggernaut with multiplier 3 and no property name gives 3.
        StaticString size = this.Size;
        if (Ship.ShipSizeLarge == size)
        {
            return 4;
        }
        if (Ship.ShipSizeMedium == size)
        {
            return 2;
        }
        if (Ship.ShipSizeJuggernaut == size)
        {
            if (!StaticString.IsNullOrEmpty(this.HullDefinition.ModuleCostMultiplierProperty))
            {
                return Gui.PlayerEmpire.GetPropertyValue(this.HullDefinition.ModuleCostMultiplierProperty);
            }
            else if (this.HullDefinition.ModuleCostMultiplier != 1)
            {
                return this.HullDefinition.ModuleCostMultiplier;
            }
        }

        return 1;
    }

    /// <summary>
    /// Lazily yields the hull descriptors whose type equals the given one, in definition order.
    /// </summary>
    private IEnumerable<SimulationDescriptor> GetDescriptorsFromType(StaticString type)
    {
        foreach (SimulationDescriptor descriptors in this.HullDefinition.Descriptors)
        {
            if (type == descriptors.Type)
            {
                yield return descriptors;
            }
        }
    }

    #endregion
}
