/*
 * Tooltip wrapper for a single hero trait such as affinity, class or politics; its Category is
 * whatever category string the creator passes in. Its description is the localized base text
 * followed by any extra text a caller sets.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;

public class GuiHeroProperty : GuiWrapper, IHeroClassAffectingOddsProvider
{
    public const string CategoryHeroAffinity = "CategoryHeroAffinity";
    public const string CategoryHeroClass = "CategoryHeroClass";
    public const string CategoryHeroPolitics = "CategoryHeroPolitics";

    private string propertyCategory;

    public GuiHeroProperty(StaticString propertyName, StaticString propertyCategory) : base(propertyName)
    {
        this.propertyCategory = propertyCategory;
        // Starts empty, so Description appends nothing until a caller sets it.
        this.AdditionalDescription = string.Empty;
    }

    /// <summary>
    /// Gets the Category of the underlying game item.
    /// Used for the tooltip.
    /// </summary>
    /// <returns>a constant string value (i.e. <see cref="GuiHeroProperty.CategoryHeroAffinity"/>).</returns>
    public override string Category
    {
        get
        {
            return this.propertyCategory;
        }
    }

    /// <summary>
    /// Gets the description.
    /// Used for the tooltip.
    /// </summary>
    public override string Description
    {
        get
        {
            // Only the base description is localized; AdditionalDescription is appended as given.
            return Gui.Localize(base.Description) + this.AdditionalDescription;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "HeroProperty";
        }
    }

    public string AdditionalDescription
    {
        get;
        set;
    }

    public string AffectedBy
    {
        get
        {
            // AffectedBy is forwarded from the underlying GUI element when that element implements
            // the same interface; otherwise it is empty.
            IHeroClassAffectingOddsProvider affectingGui = guiElement as IHeroClassAffectingOddsProvider;
            if (affectingGui != null)
            {
                return Gui.Localize(affectingGui.AffectedBy);
            }

            return String.Empty;
        }
    }
}
