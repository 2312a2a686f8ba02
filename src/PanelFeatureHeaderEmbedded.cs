/*
 * Shows a compact header inside another panel: the target's title, plus a category line with icon
 * and optional subcategory arc when the target has a category. A target that is not an
 * ITitleProvider is not failed. Instead, a warning is logged and the label shows the target's
 * string followed by " Title". The category text is built up in the categoryLine field and copied
 * to the CategoryTitle label at the end.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHeaderEmbedded : GuiPanelFeature
{
    public AgePrimitiveLabel TitleLabel;

    public AgeTransform CategoryGroup;

    public AgePrimitiveImage CategoryIcon;

    public AgePrimitiveLabel CategoryTitle;

    public AgePrimitiveArc SubcategoryArc;

    /// <summary>
    /// When set, a known subcategory's localized title is appended to the category line, coloured
    /// with the subcategory's colour.
    /// </summary>
    public bool DisplaySubcategoryTitle;

    /// <summary>
    /// The field is rebuilt from the category title whenever a category is present. In the
    /// no-category branch it keeps its previous value, but the category group is hidden there.
    /// </summary>
    private string categoryLine = string.Empty;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
        }
        else
        {
            ITitleProvider titleProvider = this.target as ITitleProvider;
            if (titleProvider == null)
            {
                Gui.LogWarning(base.GetType() + ": Target '{0}' is not a ITitleProvider.", new object[]
                {
                    this.target
                });
                this.TitleLabel.Text = target.ToString() + " Title";
            }
            else
            {
                IGuiCategoryProvider guiCategoryProvider = this.target as IGuiCategoryProvider;
                if (guiCategoryProvider != null && !string.IsNullOrEmpty(guiCategoryProvider.Category))
                {
                    // The title label stops at 35 percent, leaving room below for the category
                    // group; the no-category branch extends it to 100.
                    this.TitleLabel.AgeTransform.PercentBottom = 35f;
                    this.TitleLabel.Text = titleProvider.Title;
                    this.CategoryGroup.Visible = true;
                    this.CategoryIcon.Image = Gui.GetTexture(guiCategoryProvider.Category, Gui.ImageSize.Small, null);
                    this.CategoryIcon.TintColor = global::UnityEngine.Color.white;
                    // The category line text is looked up from the category name and localized
                    // here, rather than taken from the provider's CategoryTitle.
                    this.categoryLine = Gui.Localize(Gui.GetTitle(guiCategoryProvider.Category));
                    if (!string.IsNullOrEmpty(guiCategoryProvider.SubCategory))
                    {
                        ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(guiCategoryProvider.SubCategory);
                        if (extendedGuiElement != null)
                        {
                            Color color = extendedGuiElement.Color;
                            if (this.DisplaySubcategoryTitle)
                            {
                                this.categoryLine += string.Format(" ({0}{1}#REVERT#)", AgeUtils.ColorToHexaKey(extendedGuiElement.Color), Gui.Localize(extendedGuiElement.Title));
                            }
                            // The arc is optional for the subcategory colour and the aesthetics
                            // override below.
                            if (this.SubcategoryArc != null)
                            {
                                this.SubcategoryArc.TintColor = color;
                            }
                        }
                    }
                    // The aesthetics override applies whenever a category is present, even without
                    // a subcategory, and replaces the arc colour, icon and icon tint.
                    IUnlockAestheticsProvider unlockAestheticsProvider = target as IUnlockAestheticsProvider;
                    if (unlockAestheticsProvider != null)
                    {
                        if (this.SubcategoryArc != null)
                        {
                            this.SubcategoryArc.TintColor = unlockAestheticsProvider.SubCategoryColor;
                        }
                        this.CategoryIcon.Texture = unlockAestheticsProvider.CategoryIcon;
                        this.CategoryIcon.TintColor = unlockAestheticsProvider.CategoryColor;
                    }
                    this.CategoryTitle.Text = this.categoryLine;
                }
                else
                {
                    this.CategoryGroup.Visible = false;
                    this.TitleLabel.AgeTransform.PercentBottom = 100f;
                    this.TitleLabel.Text = titleProvider.Title;
                }
            }
        }
    }

    protected override void FailAndHide(string format, params object[] args)
    {
        // The title is cleared before base failure handling, so no stale title stays on screen.
        this.TitleLabel.Text = string.Empty;
        base.FailAndHide(format, args);
    }
}
