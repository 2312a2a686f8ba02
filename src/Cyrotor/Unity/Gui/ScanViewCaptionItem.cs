/*
 * Binds one caption row: a localized title, and a small icon tinted with the element's color,
 * sized from the texture and upscale factor and centered in its parent.
 */
namespace Cyrotor.Unity.Gui
{
    using UnityEngine;

    public class ScanViewCaptionItem : GuiBehaviour
    {
        public AgePrimitiveLabel Title;
        public AgePrimitiveImage Icon;

        public void Bind(ScanViewCaptionItemGuiElement captionItemGuiElement)
        {
            this.Title.Text = global::Gui.Localize(captionItemGuiElement.Title);
            Texture2D texture = global::Gui.GetTexture(captionItemGuiElement, global::Gui.ImageSize.Small, null);
            this.Icon.Image = texture;
            // Width and height both use the texture width, so the icon is square; a 24-pixel
            // texture at upscale 3 becomes 48 by 48.
            this.Icon.AgeTransform.Width = ((float) texture.width) * (AgeUtils.CurrentUpscaleFactor() / 1.5f);
            this.Icon.AgeTransform.Height = ((float) texture.width) * (AgeUtils.CurrentUpscaleFactor() / 1.5f);

			this.Icon.AgeTransform.CenterOnParentHorizontally();
			this.Icon.AgeTransform.CenterOnParentVertically();

			this.Icon.TintColor = captionItemGuiElement.Color;
        }
    }
}
