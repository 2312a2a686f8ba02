/*
 * Shows the owner of the star system that defends a ground battle: the leader name and portrait,
 * the system type and a defender summary item. When the faction model loads, an animated portrait
 * replaces the still one. Bind resets the toggle and fills every part, while Unbind releases only
 * the animated portrait.
 */
#define ENABLE_DIAGNOSTICS
#pragma warning disable 168
#pragma warning disable 219
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class EmpireSystemCard : GuiBehaviour
{
    public AgeControlToggle Toggle;
    public AgePrimitiveLabel EmpireTitleLabel;
    public AgePrimitiveImage EmpireStillPortrait;
    public AnimatedPortraitDisplay EmpireAnimatedPortrait;
    public AgePrimitiveLabel SystemTypeLabel;
    public GroundBattleOpponentItem DefenderItem;

    public GuiEmpire GuiEmpire { get; private set; }
    
    public ColonizedStarSystem System { get; private set; }

    public void Bind(GuiGroundBattle guiGroundBattle, Fleet fleet)
    {
        this.Toggle.State = false;
        this.System = guiGroundBattle.Defender;
        this.GuiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.System.Empire);
        this.BindEmpire();
        // The key is built from the state's name, so a state named X looks up
        // "%StarSystemLabelSystemTypeXTitle".
        this.SystemTypeLabel.Text = Gui.Localize(string.Format("%StarSystemLabelSystemType{0}Title", this.System.State.ToString()));

        // Unbinding before rebinding releases the item's previous battle.
        this.DefenderItem.Unbind();
        this.DefenderItem.Bind(guiGroundBattle, GroundBattleOpponent.Defender, Gui.PlayerEmpire);
    }

    public void Unbind()
    {
        this.UnbindAnimatedPortrait();
    }

    private void BindEmpire()
    {
        this.EmpireTitleLabel.Text = this.GuiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
        // Major empires show the leader-size image; other empires show the large one.
        this.EmpireStillPortrait.Image = this.GuiEmpire.GetImage(this.GuiEmpire.IsMajor ? Gui.ImageSize.Leader : Gui.ImageSize.Large);
        this.BindAnimatedPortrait();
    }

    private void BindAnimatedPortrait()
    {
        // Unbinding first lets the card be rebound without keeping the previous model. The still
        // portrait shows whenever there is no animated portrait component or no model loaded.
        this.UnbindAnimatedPortrait();
        if (this.EmpireAnimatedPortrait != null)
        {
            GameObject gameObject = this.GuiEmpire.GuiFaction.LoadModel(false);
            this.EmpireAnimatedPortrait.AgeTransform.Visible = (gameObject != null);
            if (gameObject != null)
            {
                this.EmpireAnimatedPortrait.Bind(gameObject, null, true, true, null, null, null);
            }
        }
        this.EmpireStillPortrait.Visible = (this.EmpireAnimatedPortrait == null || !this.EmpireAnimatedPortrait.AgeTransform.Visible);
    }

    private void UnbindAnimatedPortrait()
    {
        if (this.EmpireAnimatedPortrait != null)
        {
            this.EmpireAnimatedPortrait.Unbind();
        }
    }
}
