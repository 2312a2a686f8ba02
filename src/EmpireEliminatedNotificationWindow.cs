/*
 * Shows the notification that an empire was eliminated, with two layouts: EliminationGroups when
 * the eliminated empire is the player, and NormalGroups otherwise. When the player is the one
 * eliminated, the window cannot be dismissed or minimized and swallows all input. The score screen
 * callback hides and dismisses the notification, shows the victory screen bound to an end-game
 * summary made at show time, and disconnects the game client. Handlers subscribed in OnBeginShow
 * and removed in OnEndHide mark the window Dirty when the turn state or the saving status changes.
 */
#region

using Cyrotor;
using UnityEngine;

#endregion

/// <summary>
///   Represents a <see cref="NotificationWindow" /> that handles a <see cref="NotificationEmpireEliminated" />.
/// </summary>
[OptionalRegisteredGuiElement]
public class EmpireEliminatedNotificationWindow : SimpleDescriptionNotificationWindow
{
    #region Fields

    public AgeTransform[] EliminationGroups;

    public AgeTransform[] NormalGroups;

    public AgeTransform ScoreScreenButton;

    private EndGameSummary endGameSummary;

    #endregion

    #region Public Properties
    public NotificationEmpireEliminated NotificationEmpireEliminated
    {
        get
        {
            return this.GuiNotification as NotificationEmpireEliminated;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// The button is wired by method name, so renaming OnScoreScreenCb breaks the link without any
    /// compile error.
    /// </summary>
    public override void BindControls()
    {
        base.BindControls();
        AgeControlButton scoreScreenButton = this.ScoreScreenButton.GetComponent<AgeControlButton>();
        scoreScreenButton.OnActivateObject = base.gameObject;
        scoreScreenButton.OnActivateMethod = "OnScoreScreenCb";
    }

    /// <summary>
    /// Returning true reports the input as handled, so the base handling never runs while the
    /// player is the eliminated empire.
    /// </summary>
    public override bool HandleInput(StaticString inputAction)
    {
        if (this.NotificationEmpireEliminated.EliminatedEmpire == Gui.PlayerEmpire)
        {
            return true;
        }

        return base.HandleInput(inputAction);
    }

    protected override void OnGameReleasing()
    {
        base.OnGameReleasing();
        // Drops the summary so that the next game creates a fresh one.
        this.endGameSummary = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // These subscriptions are paired with the removals in OnEndHide; a second show without a
        // hide in between would add the handlers again.
        Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>().GameClientStateChange += this.EndTurnService_GameClientStateChange;
        Gui.GuiGameWindowService.SavingStatusChanged += this.IGuiGameWindowService_SavingStatusChanged;

        if (this.NotificationEmpireEliminated.EliminatedEmpire.Index == Gui.PlayerEmpire.Index)
        {
            // The summary is built only for the player's own elimination, created once and reused
            // on later shows.
            if (this.endGameSummary == null)
            {
                this.endGameSummary = new EndGameSummary(Gui.Game);
            }
        }
    }

    protected override void OnEndHide()
    {
        Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>().GameClientStateChange -= this.EndTurnService_GameClientStateChange;
        Gui.GuiGameWindowService.SavingStatusChanged -= this.IGuiGameWindowService_SavingStatusChanged;

        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();

        // The two group sets are exclusive: each one gets the opposite visibility of the other.
        bool isEliminated = this.NotificationEmpireEliminated.EliminatedEmpire == Gui.PlayerEmpire;

        for (int index = 0; index < this.EliminationGroups.Length; index++)
        {
            this.EliminationGroups[index].Visible = isEliminated;
        }

        for (int index = 0; index < this.NormalGroups.Length; index++)
        {
            this.NormalGroups[index].Visible = !isEliminated;
        }

        // Rechecked on each Refresh, which the turn-state and saving handlers request by setting
        // Dirty.
        Gui.GuiGameWindowService.DisableButtonIfSavingOrNotReady(this.ScoreScreenButton, Gui.Localize("%NotificationVictoryScoreScreenDescription"), true);
    }

    protected override void OnDismissCb(GameObject obj = null)
    {
        if (this.NotificationEmpireEliminated.EliminatedEmpire == Gui.PlayerEmpire)
        {
            return;
        }

        base.OnDismissCb(obj);
    }

    protected override void OnMinimizeCb(GameObject obj = null)
    {
        if (this.NotificationEmpireEliminated.EliminatedEmpire == Gui.PlayerEmpire)
        {
            return;
        }

        base.OnMinimizeCb(obj);
    }

    /// <summary>
    /// Steps run in this order: the window is hidden and its notification dismissed, a black
    /// curtain is shown, the victory screen is bound to endGameSummary, and then the client
    /// disconnects with GameHasEnded. The casts throw unless the session and its client are the
    /// Session and GameClient types.
    /// </summary>
    private void OnScoreScreenCb(GameObject obj = null)
    {
        Gui.GuiService.HideWindow(this);
        Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification);

        Gui.GuiService.ShowWindow<BlackCurtainWindow>(true);
        Gui.GuiService.GetWindow<VictoryScreen>(true).Bind(this.endGameSummary);
        var sessionService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Session.ISessionService>();
        GameClient gameClient = (GameClient)((Session)sessionService.Session).GameClient;
        gameClient.Disconnect(GameDisconnectionReason.GameHasEnded);
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Only the transitions to the FinishedAndLocked or Main turn states mark the window Dirty.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }

    private void IGuiGameWindowService_SavingStatusChanged(object sender, System.EventArgs e)
    {
        this.Dirty = true;
    }
    #endregion
}
