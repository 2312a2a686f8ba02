/*
 * Adds a symbol icon to the header, showing the target's small image. The icon is tinted with the
 * target's colour when the target is an IColorProvider, and white otherwise.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureHeaderWithSymbol : PanelFeatureHeader
{
    public AgeTransform SymbolGroup;

    public AgePrimitiveImage SymbolIcon;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        // The base Bind has already failed a null target, and the symbol group is left as it was.
        if (target == null)
        {
            return;
        }
        // Unlike the base header's image, this tint ignores TintMainImage, and the small image is
        // used even when it is the white marker.
        IImageProvider imageProvider = target as IImageProvider;
        if (imageProvider != null)
        {
            this.SymbolGroup.Visible = true;
            this.SymbolIcon.Image = imageProvider.GetImage(Gui.ImageSize.Small);
            IColorProvider colorProvider = target as IColorProvider;
            if (colorProvider != null)
            {
                this.SymbolIcon.TintColor = colorProvider.Color;
            }
            else
            {
                this.SymbolIcon.TintColor = global::UnityEngine.Color.white;
            }
        }
        else
        {
            this.SymbolGroup.Visible = false;
        }
    }
}
