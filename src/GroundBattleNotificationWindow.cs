/*
 * Lays out a ground battle with the player on the left; when the player is a third party, the side
 * reported by IsEmpireThirdParty decides which participant goes left. Derived classes supply the
 * battle through the GroundBattle property, which is null here. OnBeginShow binds the info and
 * contender panels from the side properties, Refresh redraws them, and OnEndHide hides them and
 * unbinds the contender panels. The Displayed variants return DisplayedAttackerEmpire where the
 * plain ones return AttackerEmpire.
 */
using UnityEngine;

public class GroundBattleNotificationWindow : NotificationWindow
{
    /// <summary>
    /// Subclasses override this to supply the battle; every side property and OnShowLocationCb read
    /// it.
    /// </summary>
    protected virtual GroundBattle GroundBattle { get { return null; } }

    /// <summary>
    /// The player's empire, or the first participant if it's a third empire.
    /// </summary>
    protected Empire LeftEmpire
    {
        get 
        {
            GroundBattleOpponent opponent;
            // For a third party the out value picks the left side, Attacker giving the attacker
            // and anything else the defender; otherwise the player is on the left even when
            // defending.
            if (this.GroundBattle.IsEmpireThirdParty(Gui.PlayerEmpire, out opponent))
            {
                return (opponent == GroundBattleOpponent.Attacker) ? this.GroundBattle.AttackerEmpire : this.GroundBattle.DefenderEmpire;
            }
            else
            {
                return Gui.PlayerEmpire;
            }
        }
    }

    /// <summary>
    /// The first participant of the battle, or the right participant if it's a third empire.
    /// </summary>
    protected Empire DisplayedLeftEmpire
    {
        get 
        {
            Gui.AssertNotNull(this.GroundBattle);

            GroundBattleOpponent opponent;
            // Only the attacker is swapped for its displayed form; the defender and the player are
            // returned as they are.
            if (this.GroundBattle.IsEmpireThirdParty(Gui.PlayerEmpire, out opponent))
            {
                return (opponent == GroundBattleOpponent.Attacker) ? this.GroundBattle.DisplayedAttackerEmpire : this.GroundBattle.DefenderEmpire;
            }
            else
            {
                if (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire)
                {
                    return this.GroundBattle.DisplayedAttackerEmpire;
                }
                else
                {
                    return Gui.PlayerEmpire;
                }
            }
        }
    }

    /// <summary>
    /// The second participant of the battle, or the left participant if it's a third empire.
    /// </summary>
    protected Empire DisplayedRightEmpire
    {
        get 
        {
            Gui.AssertNotNull(this.GroundBattle);

            GroundBattleOpponent opponent;
            // Mirror of DisplayedLeftEmpire: each branch returns the empire not placed on the
            // left, using the displayed attacker.
            if (this.GroundBattle.IsEmpireThirdParty(Gui.PlayerEmpire, out opponent))
            {
                return (opponent == GroundBattleOpponent.Attacker) ? this.GroundBattle.DefenderEmpire : this.GroundBattle.DisplayedAttackerEmpire;
            }
            else
            {
                if (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire)
                {
                    return this.GroundBattle.DefenderEmpire;
                }
                else
                {
                    return this.GroundBattle.DisplayedAttackerEmpire;
                }
            }
        }
    }

    /// <summary>
    /// The second participant of the battle, or the right participant if it's a third empire.
    /// </summary>
    protected Empire RightEmpire
    {
        get
        {
            Gui.AssertNotNull(this.GroundBattle);

            GroundBattleOpponent opponent;
            // Mirror of LeftEmpire with the plain attacker; when the player is not the attacker,
            // the attacker is placed on the right.
            if (this.GroundBattle.IsEmpireThirdParty(Gui.PlayerEmpire, out opponent))
            {
                return (opponent == GroundBattleOpponent.Attacker) ? this.GroundBattle.DefenderEmpire : this.GroundBattle.AttackerEmpire;
            }
            else
            {
                if (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire)
                {
                    return this.GroundBattle.DefenderEmpire;
                }
                else
                {
                    return this.GroundBattle.AttackerEmpire;
                }
            }
        }
    }

    protected int LeftEmpireManpowerIndex
    {
        get
        {
            Gui.AssertNotNull(this.GroundBattle);

            GroundBattleOpponent opponent;
            // Index 0 goes with the attacker and 1 with the defender; a defending player gets 1
            // here and 0 from RightEmpireManpowerIndex.
            if (this.GroundBattle.IsEmpireThirdParty(Gui.PlayerEmpire, out opponent))
            {
                return (opponent == GroundBattleOpponent.Attacker) ? 0 : 1;
            }
            else
            {
                if (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }
    }

    protected int RightEmpireManpowerIndex
    {
        get
        {
            Gui.AssertNotNull(this.GroundBattle);

            GroundBattleOpponent opponent;
            if (this.GroundBattle.IsEmpireThirdParty(Gui.PlayerEmpire, out opponent))
            {
                return (opponent == GroundBattleOpponent.Attacker) ? 1 : 0;
            }
            else
            {
                if (this.GroundBattle.AttackerEmpire == Gui.PlayerEmpire)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // The info panels take LeftEmpire and DisplayedRightEmpire; the left contender panel takes
        // LeftEmpire only when it is the attacker, so a real attacker on the left is bound as
        // itself rather than in its displayed form.
        this.LeftBattleGroupInfoPanel.Bind(this.GroundBattle, this.LeftEmpire);
        this.LeftBattleGroupInfoPanel.Show(true);

        this.RightBattleGroupInfoPanel.Bind(this.GroundBattle, this.DisplayedRightEmpire);
        this.RightBattleGroupInfoPanel.Show(true);

        this.LeftContenderPanel.Bind(this.gameObject, this.GroundBattle, this.GroundBattle.AttackerEmpire == this.LeftEmpire ? this.LeftEmpire : this.DisplayedLeftEmpire, this.LeftEmpireManpowerIndex);
        // Contender panels get !FirstShow, so the first display passes false and later ones true,
        // while the info panels above always pass true.
        this.LeftContenderPanel.Show(!this.FirstShow);

        this.RightContenderPanel.Bind(this.gameObject, this.GroundBattle, this.DisplayedRightEmpire, this.RightEmpireManpowerIndex);
        this.RightContenderPanel.Show(!this.FirstShow);
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        // The info panels are only hidden and get rebound on the next OnBeginShow; the contender
        // panels are unbound before hiding.
        this.LeftBattleGroupInfoPanel.Hide(true);
        this.RightBattleGroupInfoPanel.Hide(true);

        this.LeftContenderPanel.Unbind();
        this.LeftContenderPanel.Hide(true);
        this.RightContenderPanel.Unbind();
        this.RightContenderPanel.Hide(true);
    }

    protected override void Refresh()
    {
        base.Refresh();

        // The panels are refreshed right after the base refresh, using the bindings set in
        // OnBeginShow.
        this.BattleTitle.Text = this.GuiNotification.GetTitle();

        this.LeftBattleGroupInfoPanel.RefreshNow();
        this.RightBattleGroupInfoPanel.RefreshNow();

        this.LeftContenderPanel.RefreshNow();
        this.RightContenderPanel.RefreshNow();
    }

    #region UI Callbacks

    protected override void OnShowLocationCb(UnityEngine.GameObject obj = null)
    {
        GroundBattle battle = GroundBattle;
        StarSystemNode starSystemNode = battle.DefenderNode;
        // A battle without a defender node has no position to focus, so the click does nothing.
        if (starSystemNode == null)
        {
            return;
        }

        Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(starSystemNode.GalaxyPosition);
        // After moving the galaxy view to the defender's position, the notification is toggled
        // through the notification service.
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
    }

    /// <summary>
    /// Empty hooks that subclasses override to react when the pointer enters or leaves a troop
    /// cell.
    /// </summary>
    protected virtual void OnMouseEnterTroopCell(TroopCell troopCell)
    {
    }

    protected virtual void OnMouseLeaveTroopCell(TroopCell troopCell)
    {
    }

    private void OnApplyHighDefinition(float scale)
    {
        // A scale change only sets Dirty on the window; the scale value is not read.
        this.Dirty = true;
    }

    #endregion

    #region UI Elements

    public AgePrimitiveLabel BattleTitle;
    public BattleGroupInfoPanel LeftBattleGroupInfoPanel;
    public BattleGroupInfoPanel RightBattleGroupInfoPanel;

    public AgeTransform BattleDisk;
    public BattlePowerGauge BattlePowerGauge;

    public GroundBattleContenderBasePanel LeftContenderPanel;
    public GroundBattleContenderBasePanel RightContenderPanel;

    #endregion
}
