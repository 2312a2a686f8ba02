/*
 * Shows a small icon for a running hacking program, with a tooltip and a show/hide animation
 * staggered by the item's index. Bind forwards the button's mouse enter and leave to the client,
 * then applies the visibility instantly. Clicking asks for confirmation, and only a program that
 * can be cancelled gets there. Once confirmed, a cancel order is posted.
 */
using System;
using UnityEngine;


public class HackingProgramItem : GuiBehaviour
{
    public AgeControlButton Button;
    public AgePrimitiveImage Icon;
    public AgeModifierSet ModifierSet;

    private int index;

    public float delayInterval = 0.1f;

    public GuiHackingProgram GuiProgram { get; private set; }

    public void Bind(GuiHackingProgram guiProgram, GameObject client, bool visible, int index)
    {
        this.AgeTransform.Visible = true;
        this.index = index;

        this.GuiProgram = guiProgram;
        Gui.AssertNotNull(this.GuiProgram.Program);
        this.Icon.Image = this.GuiProgram.GetImage(Gui.ImageSize.Small);

        this.AgeTransform.AgeTooltip.Target = this.GuiProgram;
        this.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;

        this.Button.OnMouseEnterObject = client;
        this.Button.OnMouseLeaveObject = client;

        this.Animate(visible, true);
    }

    public void Unbind()
    {
        this.GuiProgram = null;
        this.AgeTransform.AgeTooltip.ReleaseData();
    }

    /// <summary>
    /// When showing, each modifier starts after index × delayInterval seconds (index 4 gives 0.4)
    /// unless noDelay is set. With instant, the modifiers are reset instead of played.
    /// </summary>
    public void Animate(bool show, bool instant = false, bool noDelay = false)
    {
        if (show)
        {
            for (int i = 0; i < this.ModifierSet.ModifierItems.Length; i++)
            {
                AgeModifierItem ageModifierItem = this.ModifierSet.ModifierItems[i];
                ageModifierItem.StartDelay = (noDelay ? 0f : ((float)this.index * this.delayInterval));
            }
        }
        if (instant)
        {
            this.ModifierSet.ResetModifiers(!show, true);
            return;
        }
        this.ModifierSet.StartModifiers(show);
    }

    private void OnClickCb(GameObject obj = null)
    {
        // Programs that can't be cancelled ignore the click and open no box.
        if (!this.GuiProgram.Program.CanBeCancelled(null))
        {
            return;
        }
        Gui.GuiService.ShowMessage(Gui.Localize("%CancelHackingProgramConfirmation"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancelProgram), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
    }

    private void OnConfirmCancelProgram(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result == MessageBoxResult.Ok)
        {
            OrderCancelHackingProgram order = new OrderCancelHackingProgram(this.GuiProgram.Program.GUID, false);
            Gui.GetActivePlayerController().PostOrder(order);
        }
    }
}
