/*
 * Wraps an unlock datatable entry for display, binding to the entry's name and requiring that a
 * GUI element exist for it, so a missing one is logged at construction. It adds a category icon
 * and a subcategory color resolved from GUI elements. When a name or element is missing, it falls
 * back to a transparent result and logs a warning. It swaps the approval subcategory for the honor
 * one when the inspected filter provider allows honor.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class GuiUnlock : GuiWrapper, IUnlockAestheticsProvider
{
    public GuiUnlock(UnlockDatatableElement unlockElement)
        : base(unlockElement.Name)
    {
        Unlock = unlockElement;
    }

    /// <summary>
    /// Read by Bind inside the base constructor, which is why a constant is returned; this makes
    /// the missing-element warning apply to every unlock.
    /// </summary>
    public override bool EnforceValidGuiElement
    {
        get { return true; }
    }

    public UnlockDatatableElement Unlock { get; private set; }

    public virtual Texture2D CategoryIcon
    {
        get
        {
            // The icon is cached after its first resolution, including the transparent fallback,
            // so each missing-category warning is logged once per instance.
            if (categoryIcon == null)
            {
                // Category is virtual and GuiWrapper's default is empty, so without an override
                // this branch takes the fallback.
                if (!string.IsNullOrEmpty(Category))
                {
                    GuiElement guiElement = Gui.GetGuiElement(Category);
                    if (guiElement != null)
                    {
                        categoryIcon = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
                    }
                    else
                    {
                        Diagnostics.LogWarning("Missing category GuiElement for unlock <{0}>", Unlock.Name);
                        categoryIcon = Gui.GetTransparentTexture();
                    }
                }
                else
                {
                    Diagnostics.LogWarning("Missing category string for unlock <{0}>", Unlock.Name);
                    categoryIcon = Gui.GetTransparentTexture();
                }
            }

            return categoryIcon;
        }
    }

    public virtual Color CategoryColor
    {
        get
        {
            return Color.white;
        }
    }

    public virtual Color SubCategoryColor
    {
        get
        {
            // Unlike the icon, the color is recomputed on every read; the field holds only the
            // last result, and a missing subcategory logs a warning on each access.
            if (!string.IsNullOrEmpty(SubCategory))
            {
                ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(SubCategory);
                if (extendedGuiElement != null)
                {
                    subCategoryColor = extendedGuiElement.Color;
                }
                else
                {
                    Diagnostics.LogWarning("Missing SubCategory ExtendedGuiElement '{0}' for unlock <{1}>", SubCategory, Unlock.Name);
                    subCategoryColor = Color.clear;
                }
            }
            else
            {
                Diagnostics.LogWarning("Missing SubCategory string for unlock <{0}>", Unlock.Name);
                subCategoryColor = Color.clear;
            }

            return subCategoryColor;
        }
    }

    public override string SubCategory
    {
        get
        {
            // Both the non-null provider and CanUseHonor are required; otherwise the base
            // subcategory is returned unchanged.
            if (base.SubCategory == GuiUnlock.SubCategoryApproval && Gui.InspectedPropertyFilterProvider != null && Gui.InspectedPropertyFilterProvider.CanUseHonor)
            {
                return GuiUnlock.SubCategoryHonor;
            }

            return base.SubCategory;
        }
    }

    public static readonly string SubCategoryApproval = "SubCategoryApproval";
    public static readonly string SubCategoryHonor = "SubCategoryHonor";

    private Texture2D categoryIcon;
    private Color subCategoryColor;
}
