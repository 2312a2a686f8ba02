/*
 * Shows the winner of a star system's exploration minigame as an icon whose tooltip names the
 * winner, or hides itself when there is no winner.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class StarSystemLabelExplorationWinner : GuiBehaviour
{
    public AgePrimitiveImage WinnerIcon;
    public AgeTooltip Tooltip;

    public void Refresh(ExplorationMinigameObjective minigameObjective)
    {
        if (StaticString.IsNullOrEmpty(minigameObjective.Winner))
        {
            base.AgeTransform.Visible = false;
        }
        else
        {
            this.WinnerIcon.Image = Gui.GetTexture(minigameObjective.Winner, Gui.ImageSize.Small);

            // The winner's symbol and localized title are joined with a space, colorized, and
            // inserted into the localized description.
            string winnerName = Gui.ColorizeText(Gui.GetSymbolString(minigameObjective.Winner) + " " + Gui.GetLocalizedTitle(minigameObjective.Winner), Gui.VariableColorString);
            this.Tooltip.Content = Gui.Localize("%StarSystemLabelExplorationWinnerDescription", winnerName);

            base.AgeTransform.Visible = true;
        }
    }
}
