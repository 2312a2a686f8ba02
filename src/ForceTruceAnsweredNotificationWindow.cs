/*
 * Shows the answer to a forced truce: the receiving and providing sides, and the war-exhaustion
 * compensation as a signed label and a two-colour gauge. OnBeginShow prepares the tributes before
 * the base show, and Refresh fills the widgets shared through the base class before calling the
 * base refresh.
 */
using UnityEngine;

public class ForceTruceAnsweredNotificationWindow : ForceTruceBaseNotificationWindow
{
    private NotificationForceTruceAnswered NotificationForceTruceAnswered { get; set; }

    protected override void OnBeginShow(bool instant)
    {
        this.NotificationForceTruceAnswered = this.GuiNotification as NotificationForceTruceAnswered;
        Gui.Assert(this.NotificationForceTruceAnswered != null);

        for (int i = 0; i < this.NotificationForceTruceAnswered.DiplomaticTributes.Length; i++)
        {
            DiplomaticTribute tribute = this.NotificationForceTruceAnswered.DiplomaticTributes[i];
            // A tribute with neither empire set is taken as not yet linked to the game, so
            // LoadGame resolves it before the window reads it.
            if (tribute.EmpireWhichProvides == null && tribute.EmpireWhichReceives == null)
            {
                tribute.LoadGame(Gui.Game);
            }
        }

        base.OnBeginShow(instant);
    }

    protected override void Refresh()
    {
        this.NotificationForceTruceAnswered = this.GuiNotification as NotificationForceTruceAnswered;
        Gui.AssertNotNull(this.NotificationForceTruceAnswered);

        // Receivers fill the winner slots and providers the loser slots; the gauge below reads
        // element zero of both lists, so each must hold at least one empire.
        this.SetParticipantLabel(this.WinnerTitle, this.WinnerLabel, this.WinnerGradientBackground, this.NotificationForceTruceAnswered.EmpiresWhichReceives);
        this.SetParticipantLabel(this.LooserTitle, this.LooserLabel, this.LooserGradientBackground, this.NotificationForceTruceAnswered.EmpiresWhichProvides);

        // label
        this.WarScoreLabel.Text = string.Format("{0}[warPoint]", this.NotificationForceTruceAnswered.TotalWarExhaustCompensation * (this.NotificationForceTruceAnswered.IsWinner ? 1f : -1f));

        // gauge, you always start at 100 as this is the compensation the other side had to pay
        // later this value becomes "how much did we had to pay in war endurance"
        this.WarScoreGauge.Refresh(
            100f,
            this.NotificationForceTruceAnswered.EmpiresWhichReceives[0].Color,
            Mathf.Clamp(100f - this.NotificationForceTruceAnswered.TotalWarExhaustCompensation, 0f, 100f),
            this.NotificationForceTruceAnswered.EmpiresWhichProvides[0].Color,
            0.5f,
            false);

        base.Refresh();
    }
}
