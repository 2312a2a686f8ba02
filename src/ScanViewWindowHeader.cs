/*
 * Sets the scan view's title text, sizes the section to the label and places its right edge
 * against the top title panel of the game overlay. Before Refresh, Load must have set the client
 * window and a gui element must be assigned.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;

public class ScanViewWindowHeader : ScanViewWindowSection
{
    public AgePrimitiveLabel TitleLabel;
    public AgeControlButton Button;

    public ScanViewWindowHeader()
    {
    }

    public override void Bind(Empire empire)
    {
        base.Bind(empire);
        // Routes button activation to the client window's game object, so Load must run before
        // Bind.
        Button.OnActivateObject = base.Client.gameObject;
        AgeTransform.Visible = true;
    }

    public override void Refresh()
    {
        base.Refresh();

        if (ScanViewGuiElement != null)
        {
            TitleLabel.Text = ScanViewGuiElement.Title;
            AgeTransform.Width = TitleLabel.AgeTransform.Width + TitleLabel.AgeTransform.PixelMarginRight;
            GameOverlayWindow gameOverLayWindow = Gui.GuiService.GetWindow<GameOverlayWindow>(true);
            var topBar = gameOverLayWindow.TopTitlePanel.AgeTransform;
            var scanCount = gameOverLayWindow.TopTitlePanel.ScanGroup;
            // Aligns the right edge with the scan group's offset point on the top bar. Example:
            // bar X 100, bar width 800, offset -50, own width 200, margin 10 gives 100 + 800 - 50
            // - 200 + 10 = 660.
            AgeTransform.X = (topBar.X + topBar.Width + scanCount.PixelOffsetLeft - (AgeTransform.Width) + TitleLabel.AgeTransform.PixelMarginRight);
        }
        else
        {
            TitleLabel.Text = Gui.ColorizeText("Missing GuiElement", Gui.ColorFrom255Based(255, 160, 255, 255));
        }
    }
}
