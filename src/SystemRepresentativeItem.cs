/*
 * Shows a political faction's tinted icon and a count, and points the element's own tooltip at
 * that faction for the player's empire.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class SystemRepresentativeItem : GuiBehaviour
{
    public AgePrimitiveImage ClassIcon;

    public AgePrimitiveLabel ProbabilityLabel;

    public void Refresh(StaticString politics, int count, AgeTransform anchor)
    {
        // The wrapper looked up by politics key supplies the image, colour and tooltip class.
        var p = Gui.GuiWrapperProviderService.GetGuiPolitics(politics);

        this.ClassIcon.Image = p.GetImage(Gui.ImageSize.Small);
        this.ClassIcon.TintColor = p.Color;
        this.ProbabilityLabel.Text = count.ToString();

        this.AgeTransform.AgeTooltip.Class = p.TooltipClass;
        this.AgeTransform.AgeTooltip.Content = politics;
        this.AgeTransform.AgeTooltip.Target = p;
        this.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;
        this.AgeTransform.AgeTooltip.Anchor = anchor;
    }
}
