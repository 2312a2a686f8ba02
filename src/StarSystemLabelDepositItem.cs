/*
 * Shows one resource deposit group on a star system label. Its tint and icon come from the group's
 * GUI element, and it is greyed out unless the player empire exploits the deposit.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui;

public class StarSystemLabelDepositItem : GuiBehaviour
{
    public AgePrimitiveImage ResourceImage;
    public AgeTooltip AgeTooltip;

    public void Bind(StarSystemNode starSystemNode, GuiResourceDepositGroup guiResourceDepositGroup)
    {
        ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(guiResourceDepositGroup.Name);
        if (extendedGuiElement != null)
        {
            base.AgeTransform.Visible = true;
            ResourceImage.TintColor = extendedGuiElement.Color;
            ResourceImage.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small);

            //# If a deposit is not exploited then the resource is greyed out.
            var failureInfos = new List<FailureInfo>();
            ResourceImage.AgeTransform.Enable = guiResourceDepositGroup.IsExploited(Gui.PlayerEmpire, failureInfos);
            if (this.AgeTooltip != null)
            {
                this.AgeTooltip.Class = guiResourceDepositGroup.TooltipClass;
                this.AgeTooltip.Target = guiResourceDepositGroup;
                this.AgeTooltip.Content = Gui.FormatFailureInfos(failureInfos, Gui.Rounding.None);
            }
        }
        else
        {
            // When no GUI element exists for the group's name, the item logs an error and stays
            // hidden.
            Gui.LogError("'{0}' gui element doesn't exist !", guiResourceDepositGroup.Name);
            base.AgeTransform.Visible = false;
        }
    }

    /// <summary>
    /// Only hides the item; no tooltip data is released.
    /// </summary>
    public void Unbind()
    {
        base.AgeTransform.Visible = false;
    }
}
