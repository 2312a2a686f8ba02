/*
 * Fills a tooltip header from the bound target with a title, an optional large or small image, and
 * a category line with an icon and a subcategory arc. It then stacks the visible groups from top
 * to bottom and sets the panel height to their sum. Bind first gathers values into locals that
 * start as empty strings and Unity's white texture, which marks "no image". It then overrides them
 * from optional interfaces on the target, in a fixed order. Layout runs only after every value is
 * chosen, because the title and category margins depend on whether the small image group is
 * visible.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHeader : GuiPanelFeature
{
    public AgeTransform TitleGroup;

    public AgePrimitiveLabel TitleLabel;

    public AgeTransform LargeImageGroup;

    public AgePrimitiveImage LargeImage;

    public AgeTransform SmallImageGroup;

    public AgePrimitiveImage SmallImage;

    public AgeTransform CategoryGroup;

    public AgePrimitiveArc SubcategoryArc;

    public AgePrimitiveImage CategoryIcon;

    public AgePrimitiveLabel CategoryLabel;

    private const float MinTitleGroupHeight = 26f;

    private const float MinCategoryGroupHeight = 32f;

    private const float CategoryLabelOffsetNoImage = 6f;

    private const float CategoryLabelOffsetWithImage = 32f;

    /// <summary>
    /// A null target, or one that is not an ITitleProvider, goes to FailAndHide, which shows only
    /// the title group with the message. A target that is not an IImageProvider also fails, and the
    /// method returns before any layout is done.
    /// </summary>
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide(string.Format("Target is null: Content={0}, Context={1}, TooltipDescription={2}", content, (context == null) ? "null" : context.GetType().ToString(), this.TooltipDescription), new object[0]);
        }
        else
        {
            string title = string.Empty;
            // The white texture is the "no image" marker, and later checks compare against it. A
            // provider that returns whiteTexture is therefore treated as having no image.
            Texture2D largeTexture = Texture2D.whiteTexture;
            Texture2D smallTexture = Texture2D.whiteTexture;
            Texture2D categoryTexture = Texture2D.whiteTexture;
            string categoryTitle = string.Empty;
            // The arc is cleared on every bind and is only recoloured below, from a known
            // subcategory element or an aesthetics provider. A target without either shows an
            // uncoloured arc.
            this.SubcategoryArc.TintColor = global::UnityEngine.Color.clear;
            // The small image is drawn at its pixel size times the upscale factor divided by 1.5.
            // For example, at upscale 1.5 a 64x64 texture stays 64x64, and at upscale 3 it becomes
            // 128x128.
            float scaleFactor = AgeUtils.CurrentUpscaleFactor() / 1.5f;
            ITitleProvider titleProvider = this.target as ITitleProvider;
            if (titleProvider == null)
            {
                this.FailAndHide("Target '{0}' is not a ITitleProvider.", new object[]
                {
                    this.target
                });
            }
            else
            {
                // A non-empty full title wins; a null or empty one falls back to the plain Title
                // property.
                string fullTitle = titleProvider.GetFullTitle(this.TitleLabel, true);
                if (!string.IsNullOrEmpty(fullTitle))
                {
                    title = fullTitle;
                }
                else
                {
                    title = titleProvider.Title;
                }
                IImageProvider imageProvider = this.target as IImageProvider;
                if (imageProvider == null)
                {
                    this.FailAndHide("Target '{0}' is not a IImageProvider.", new object[]
                    {
                        this.target
                    });
                    return;
                }
                // In compact mode the provider's images are skipped unless DoNotHandleCompactMode
                // is set. Both textures then stay white, and only the category fallback below can
                // supply an image.
                if (!this.IsInCompactMode || this.DoNotHandleCompactMode)
                {
                    largeTexture = imageProvider.GetImage(Gui.ImageSize.Large);
                    // The small image is requested only when the large one is absent, so at most
                    // one of the two comes from the provider.
                    if (largeTexture == Texture2D.whiteTexture)
                    {
                        smallTexture = imageProvider.GetImage(Gui.ImageSize.Small);
                    }
                }
                IGuiCategoryProvider guiCategoryProvider = this.target as IGuiCategoryProvider;
                if (guiCategoryProvider != null && !string.IsNullOrEmpty(guiCategoryProvider.Category))
                {
                    // When the target supplied neither image, the category's large texture becomes
                    // the main image.
                    if (largeTexture == Texture2D.whiteTexture && smallTexture == Texture2D.whiteTexture)
                    {
                        largeTexture = Gui.GetTexture(guiCategoryProvider.Category, Gui.ImageSize.Large, null);
                    }
                    categoryTexture = Gui.GetTexture(guiCategoryProvider.Category, Gui.ImageSize.Small, null);
                    categoryTitle = guiCategoryProvider.CategoryTitle;
                    // The icon tint is reset to white here; an aesthetics provider further down
                    // can replace it.
                    this.CategoryIcon.TintColor = global::UnityEngine.Color.white;
                    string subCategory = guiCategoryProvider.SubCategory;
                    if (!string.IsNullOrEmpty(subCategory))
                    {
                        // There are three subcategory cases. A known extended element colours the
                        // arc and appends its localized title in its own colour. An unknown
                        // subcategory appends the raw string when UseSubCategoryGuiElement is
                        // false, or the localized name in red when it is true. Text is appended
                        // only if DisplaySubCategoryString is set; for example, "Weapons" with an
                        // unknown plain subcategory "Kinetic" becomes "Weapons (Kinetic)".
                        ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(subCategory);
                        if (extendedGuiElement != null)
                        {
                            Color color = extendedGuiElement.Color;
                            if (guiCategoryProvider.DisplaySubCategoryString)
                            {
                                categoryTitle += string.Format(" ({0}{1}#REVERT#)", AgeUtils.ColorToHexaKey(extendedGuiElement.Color), Gui.Localize(extendedGuiElement.Title));
                            }
                            this.SubcategoryArc.TintColor = color;
                        }
                        else if (!guiCategoryProvider.UseSubCategoryGuiElement)
                        {
                            if (guiCategoryProvider.DisplaySubCategoryString)
                            {
                                categoryTitle += string.Format(" ({0})", subCategory);
                            }
                        }
                        else if (guiCategoryProvider.DisplaySubCategoryString)
                        {
                            categoryTitle += string.Format(" (#FF0000#{0}#REVERT#)", Gui.Localize(subCategory));
                        }
                        // This runs after the three subcategory branches and only when a
                        // subcategory is set. Its arc colour, icon and icon tint therefore
                        // override whatever those branches chose.
                        IUnlockAestheticsProvider unlockAestheticsProvider = target as IUnlockAestheticsProvider;
                        if (unlockAestheticsProvider != null)
                        {
                            this.SubcategoryArc.TintColor = unlockAestheticsProvider.SubCategoryColor;
                            categoryTexture = unlockAestheticsProvider.CategoryIcon;
                            this.CategoryIcon.TintColor = unlockAestheticsProvider.CategoryColor;
                        }
                    }
                }
                // The large image takes precedence over the small one. A null texture is treated
                // like the white marker, and neither image is shown when ShowImage is off.
                if (largeTexture != null && largeTexture != Texture2D.whiteTexture && this.ShowImage)
                {
                    this.LargeImageGroup.Visible = true;
                    this.SmallImageGroup.Visible = false;
                    this.LargeImage.Image = largeTexture;
                    // The group height keeps the texture's aspect at the panel width. For example,
                    // a 512x256 texture gives a ratio of 2, so a 300-wide panel gets a 150-high
                    // image group.
                    float aspectRatio = (float)largeTexture.width / (float)largeTexture.height;
                    this.LargeImageGroup.Height = base.AgeTransform.Width / aspectRatio;
                    // Tinting uses the target colour only when the target asks for it through
                    // TintMainImage; otherwise the tint is reset to white.
                    IColorProvider colorProvider = this.target as IColorProvider;
                    if (colorProvider != null && colorProvider.TintMainImage)
                    {
                        this.LargeImage.TintColor = colorProvider.Color;
                    }
                    else
                    {
                        this.LargeImage.TintColor = global::UnityEngine.Color.white;
                    }
                }
                else if (smallTexture != null && smallTexture != Texture2D.whiteTexture && this.ShowImage)
                {
                    this.LargeImageGroup.Visible = false;
                    this.SmallImageGroup.Visible = true;
                    this.SmallImage.Image = smallTexture;
                    AgeTransform ageTransform = this.SmallImage.AgeTransform;
                    ageTransform.Width = (float)smallTexture.width * scaleFactor;
                    ageTransform.Height = (float)smallTexture.height * scaleFactor;
                    // Negative half-size offsets shift the image left and up by half its size,
                    // centring it on its anchor position.
                    ageTransform.PixelOffsetLeft = -0.5f * ageTransform.Width;
                    ageTransform.PixelOffsetTop = -0.5f * ageTransform.Height;
                    IColorProvider colorProvider2 = this.target as IColorProvider;
                    if (colorProvider2 != null && colorProvider2.TintMainImage)
                    {
                        this.SmallImage.TintColor = colorProvider2.Color;
                    }
                    else
                    {
                        this.SmallImage.TintColor = global::UnityEngine.Color.white;
                    }
                }
                else
                {
                    // With no usable image, or ShowImage off, both groups are hidden. That also
                    // sets the title and category right margins below to zero.
                    this.LargeImageGroup.Visible = false;
                    this.SmallImageGroup.Visible = false;
                }
                if (!string.IsNullOrEmpty(title))
                {
                    this.TitleGroup.Visible = true;
                    // The small image group's width is reserved on the right of the title, so the
                    // text does not run under the small image.
                    this.TitleGroup.PixelMarginRight = ((!this.SmallImageGroup.Visible) ? 0f : this.SmallImageGroup.Width);
                    // Extents are recomputed after the margin change, so the label has its new
                    // width before its height is measured from the text.
                    this.TitleGroup.ComputeExtents(0f, 0f);
                    this.TitleLabel.AgeTransform.ComputeExtents(0f, 0f);
                    // The label is detached from the bottom and allowed to grow only while the
                    // text is set. It is then fixed and reattached, so the group height taken from
                    // it stays put.
                    this.TitleLabel.AgeTransform.AttachBottom = false;
                    this.TitleLabel.AdjustHeightToContent = true;
                    this.TitleLabel.Text = title;
                    // The minimum height is 26 times the upscale factor; at upscale 1.5, any label
                    // shorter than 39 is raised to 39.
                    if (this.TitleLabel.AgeTransform.Height < 26f * AgeUtils.CurrentUpscaleFactor())
                    {
                        this.TitleLabel.AgeTransform.Height = 26f * AgeUtils.CurrentUpscaleFactor();
                    }
                    this.TitleGroup.Height = this.TitleLabel.AgeTransform.Height;
                    this.TitleLabel.AdjustHeightToContent = false;
                    this.TitleLabel.AgeTransform.AttachBottom = true;
                }
                else
                {
                    this.TitleGroup.Visible = false;
                }
                if (!string.IsNullOrEmpty(categoryTitle))
                {
                    this.CategoryGroup.Visible = true;
                    this.CategoryGroup.PixelMarginRight = ((!this.SmallImageGroup.Visible) ? 0f : this.SmallImageGroup.Width);
                    this.CategoryGroup.ComputeExtents(0f, 0f);
                    this.CategoryLabel.AgeTransform.ComputeExtents(0f, 0f);
                    // The icon shows only for a real category texture. The label's left margin
                    // then leaves 32 scaled pixels for it, otherwise a 6 scaled pixel inset.
                    if (categoryTexture != Texture2D.whiteTexture)
                    {
                        this.CategoryIcon.Visible = true;
                        this.CategoryIcon.Image = categoryTexture;
                        this.CategoryLabel.AgeTransform.PixelMarginLeft = 32f * AgeUtils.CurrentUpscaleFactor();
                    }
                    else
                    {
                        this.CategoryIcon.Visible = false;
                        this.CategoryLabel.AgeTransform.PixelMarginLeft = 6f * AgeUtils.CurrentUpscaleFactor();
                    }
                    this.CategoryLabel.AgeTransform.AttachBottom = false;
                    this.CategoryLabel.AgeTransform.ComputeExtents(0f, 0f);
                    this.CategoryLabel.AdjustHeightToContent = true;
                    this.CategoryLabel.Text = categoryTitle;
                    // The minimum height is 32 times the upscale factor; at upscale 2, a shorter
                    // label becomes 64 high.
                    if (this.CategoryLabel.AgeTransform.Height < 32f * AgeUtils.CurrentUpscaleFactor())
                    {
                        this.CategoryLabel.AgeTransform.Height = 32f * AgeUtils.CurrentUpscaleFactor();
                    }
                    this.CategoryGroup.Height = this.CategoryLabel.AgeTransform.Height;
                    this.CategoryLabel.AdjustHeightToContent = false;
                    this.CategoryLabel.AgeTransform.AttachBottom = false;
                }
                else
                {
                    this.CategoryGroup.Visible = false;
                }
                // Groups stack as large image, then title, then category, and hidden groups take
                // no space. For example, a 150 image, a 39 title and a hidden category put the
                // title at Y 150 and make the panel 189 high. The small image group is not
                // stacked; margins leave room beside it instead.
                float height = 0f;
                if (this.LargeImageGroup.Visible)
                {
                    this.LargeImageGroup.Y = height;
                    height += this.LargeImageGroup.Height;
                }
                if (this.TitleGroup.Visible)
                {
                    this.TitleGroup.Y = height;
                    height += this.TitleGroup.Height;
                }
                if (this.CategoryGroup.Visible)
                {
                    this.CategoryGroup.Y = height;
                    height += this.CategoryGroup.Height;
                }
                base.AgeTransform.Height = height;
            }
        }
    }

    public override void Unbind()
    {
        // The image references are dropped after the base unbind, so the panel holds no textures
        // once it is unbound.
        base.Unbind();
        this.LargeImage.Image = null;
        this.SmallImage.Image = null;
    }

    /// <summary>
    /// The error text replaces the header content: only the title group stays visible. Only args[0]
    /// is formatted, so the message can use {0} alone; with no args, the format string is shown as
    /// it is.
    /// </summary>
    protected override void FailAndHide(string format, params object[] args)
    {
        this.TitleGroup.Visible = true;
        this.LargeImageGroup.Visible = false;
        this.SmallImageGroup.Visible = false;
        this.CategoryGroup.Visible = false;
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
}
