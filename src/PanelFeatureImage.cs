/*
 * Shows the target's large image. Unbind clears it, and a failed bind replaces it with a
 * transparent texture.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureImage : GuiPanelFeature
{
    public AgePrimitiveImage Image;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
        }
        else
        {
            IImageProvider imageProvider = this.target as IImageProvider;
            if (imageProvider == null)
            {
                this.FailAndHide("Target '{0}' is not a IImageProvider.", new object[]
                {
                    this.target
                });
            }
            else
            {
                this.Image.Image = imageProvider.GetImage(Gui.ImageSize.Large);
            }
        }
    }

    public override void Unbind()
    {
        base.Unbind();
        this.Image.Image = null;
    }

    protected override void FailAndHide(string format, params object[] args)
    {
        // A transparent texture, rather than null, is assigned before base failure handling.
        this.Image.Image = Gui.GetTransparentTexture();
        base.FailAndHide(format, args);
    }
}
