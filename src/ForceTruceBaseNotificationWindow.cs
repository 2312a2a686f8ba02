/*
 * Shared base for the forced-truce windows, holding the winner and loser widgets, the war-score
 * gauge and the colour settings. SetParticipantLabel fills one side's title, label and background
 * from a list of empires, then hands the chosen colour to SetFontColor, which swaps the text tints
 * when enough colour channels pass the threshold.
 */
using System.Collections.Generic;
using UnityEngine;


public class ForceTruceBaseNotificationWindow : SimpleDescriptionNotificationWindow
{
    public AgePrimitiveLabel WinnerTitle;
    public AgePrimitiveLabel WinnerLabel;
    public AgePrimitiveImage WinnerGradientBackground;

    public AgePrimitiveLabel LooserTitle;
    public AgePrimitiveLabel LooserLabel;
    public AgePrimitiveImage LooserGradientBackground;

    public BattlePowerGauge WarScoreGauge;
    public AgePrimitiveLabel WarScoreLabel;

    public Color BackgroundColorThreshold = Color.black;
    public Color TitleColorOverride = Color.black;
    public Color LabelColorOverride = Color.black;

    protected void SetParticipantLabel(AgePrimitiveLabel title, AgePrimitiveLabel label, AgePrimitiveImage background, List<Empire> empires)
    {
        // An empty list leaves the widgets as they were, showing whatever they held before.
        if (empires.Count > 0)
        {
            GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empires[0]);

            // More than one empire is read as an alliance; the first empire's alliance supplies
            // both the name and the members iterated below, not the passed list itself.
            if (empires.Count > 1)
            {
                // it's an alliance, so show the alliance name + the tooltip with all the empire leaders
                label.Text = guiEmpire.Alliance.LocalizedName;
                List<string> names = new List<string>();
                bool isPlayer = false;
                foreach (AllianceEmpire empire in guiEmpire.Alliance)
                {
                    names.Add(Gui.GuiWrapperProviderService.GetGuiEmpire(empire.Empire).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"));
                    if (empire.Empire.Index == Gui.PlayerEmpire.Index)
                    {
                        isPlayer = true;
                    }
                }

                label.AgeTransform.AgeTooltip.Content = string.Join(", ", names.ToArray());

                // if this is the alliance the player is in, tint things with the player's color
                background.TintColor = isPlayer ? Gui.PlayerEmpire.Color : guiEmpire.Color;
                SetFontColor(title, label, isPlayer ? Gui.PlayerEmpire.Color : guiEmpire.Color);
            }
            else
            {
                // it's a single empire
                label.Text = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, false, true, false, "%EmpireYouTitle");
                // Clearing the tooltip removes a member list left from an earlier alliance display
                // on the same label.
                label.AgeTransform.AgeTooltip.Content = string.Empty;

                background.TintColor = guiEmpire.Color;
                SetFontColor(title, label, guiEmpire.Color);
            }
        }
    }

    protected void SetFontColor(AgePrimitiveLabel title, AgePrimitiveLabel label, Color colorToTest)
    {
        int matches = 0;
        // Only channels 0 to 2 (red, green, blue) are compared, alpha is ignored; with the default
        // black threshold, (0.8, 0.6, 0, 1) scores 2 and gets the overrides.
        for (int i = 0; i < 3; i++)
        {
            if (colorToTest[i] > BackgroundColorThreshold[i])
            {
                matches++;
            }
        }

        // Below two matches nothing is set, so the labels keep their current tint instead of being
        // restored.
        if (matches >= 2)
        {
            title.TintColor = TitleColorOverride;
            label.TintColor = LabelColorOverride;
        }
    }
}
