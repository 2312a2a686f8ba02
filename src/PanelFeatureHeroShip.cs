/*
 * Shows a hero's ship as a large image and a title. The title group height follows the title
 * label's content, with a minimum height.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureHeroShip : GuiPanelFeature
{
    public AgePrimitiveImage ShipImage;

    public AgeTransform ShipTitleGroup;

    public AgePrimitiveLabel ShipTitle;

    private const float MinTitleGroupHeight = 26f;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
        }
        else
        {
            IHeroShipProvider heroShipProvider = this.target as IHeroShipProvider;
            if (heroShipProvider == null)
            {
                this.FailAndHide("Target '{0}' is not a IHeroShipProvider.", new object[]
                {
                    this.target
                });
            }
            else
            {
                this.ShipImage.Image = heroShipProvider.GetShipImage(Gui.ImageSize.Large);
                // The label is allowed to grow while the text is set, then fixed and reattached to
                // the bottom, so the group height copied from it stays stable.
                this.ShipTitle.AgeTransform.AttachBottom = false;
                this.ShipTitle.AdjustHeightToContent = true;
                this.ShipTitle.Text = heroShipProvider.ShipTitle;
                // The minimum height is 26 times the upscale factor; at upscale 2, a shorter title
                // is raised to 52.
                if (this.ShipTitle.AgeTransform.Height < 26f * AgeUtils.CurrentUpscaleFactor())
                {
                    this.ShipTitle.AgeTransform.Height = 26f * AgeUtils.CurrentUpscaleFactor();
                }
                this.ShipTitleGroup.Height = this.ShipTitle.AgeTransform.Height;
                this.ShipTitle.AdjustHeightToContent = false;
                this.ShipTitle.AgeTransform.AttachBottom = true;
            }
        }
    }
}
