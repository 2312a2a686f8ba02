/*
 * Shows a hacking program the player could launch, as an icon and a label with a tooltip. Bind
 * fills the display, and Refresh then checks the program against the initiating empire. Refresh
 * hides the row on a discard failure; otherwise it disables the button and shows a hint with the
 * failure details when the program is invalid. Animate staggers the row's parts by index and
 * widens the label group to fit the text. A click sends "OnClickProgram" upward with the program
 * name, and hovering highlights the program in the scan overlay's hacking banner.
 */
using System.Collections.Generic;
using UnityEngine;


public class HackingProgramLine : GuiBehaviour
{
    public AgeControlButton Button;
    public GuiButtonHint HintButton;
    public AgeTooltip Tooltip;
    public AgePrimitiveImage Background;
    public AgePrimitiveImage Icon;
    public AgeTransform LabelGroup;
    public AgePrimitiveLabel Label;
    private GuiHackingProgram guiProgram;
    private List<FailureInfo> failureInfos = new List<FailureInfo>();
    public float delayInterval = 0.1f;

    public void Bind(GuiHackingProgram guiProgram)
    {
        this.guiProgram = guiProgram;
        this.Icon.Image = this.guiProgram.GetImage(Gui.ImageSize.Medium);
        this.Label.Text = Gui.Localize(this.guiProgram.Title);
        this.AgeTransform.AgeTooltip.Target = this.guiProgram;
    }

    public void Unbind()
    {
        this.guiProgram = null;
        this.AgeTransform.AgeTooltip.ReleaseData();
    }

    public void Refresh(Empire initiator)
    {
        this.failureInfos.Clear();
        bool isValid = this.guiProgram.IsValid(initiator, this.failureInfos);
        // The line is hidden when the validity check reports a discard failure.
        this.AgeTransform.Visible = !FailureInfo.ContainsFlag(ConstructionFlags.Discard, this.failureInfos);
        if (!this.AgeTransform.Visible)
        {
            return;
        }
        this.Button.Enable = isValid;
        this.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;
        this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(this.failureInfos, Gui.Rounding.None);
        // The hint button is visible only while the main button is disabled; FormatButtonHint
        // fills it from the same failure list.
        this.HintButton.AgeTransform.Visible = !this.Button.Enable;
        Gui.FormatButtonHint(this.HintButton.AgeTransform, this.failureInfos, false, this.Tooltip);
    }

    public void Animate(bool show, int index)
    {
        if (show)
        {
            // The row and icon start at index × delayInterval, and the background and label group
            // start 0.2 s later. For example, index 2 gives 0.2 s and 0.4 s.
            this.SetupModifier(this.AgeTransform.AgeFirstModifierSet, 0f, index);
            this.SetupModifier(this.Icon.AgeTransform.AgeFirstModifierSet, 0f, index);
            this.SetupModifier(this.Background.AgeTransform.AgeFirstModifierSet, 0.2f, index);
            this.SetupModifier(this.LabelGroup.AgeFirstModifierSet, 0.2f, index);
            AgeModifierItem modifierItem = this.LabelGroup.AgeFirstModifierSet.GetModifierItem("AgeTransform", "Width");
            // The label group widens to the text width in unscaled units plus 2.
            modifierItem.SetValue(1, 2f + this.Label.ComputeTextWidth(this.Label.Text, true) / AgeUtils.CurrentUpscaleFactor());
            this.AgeTransform.StartAllModifiers(true, true);
            return;
        }
        // Hiding leaves the delays from the last show in place.
        this.AgeTransform.StartAllModifiers(false, false);
    }

    private void SetupModifier(AgeModifierSet modifierSet, float defaultDelay, int index)
    {
        for (int i = 0; i < modifierSet.ModifierItems.Length; i++)
        {
            AgeModifierItem ageModifierItem = modifierSet.ModifierItems[i];
            ageModifierItem.StartDelay = defaultDelay + (float)index * this.delayInterval;
        }
    }

    private void OnClickCb(GameObject obj = null)
    {
        base.SendMessageUpwards("OnClickProgram", this.guiProgram.Name);
    }

    private void OnMouseEnterCb(GameObject obj = null)
    {
        // The highlight is forwarded only while the scan overlay window exists and is shown.
        ScanOverlayWindow window = Gui.GuiService.GetWindow<ScanOverlayWindow>(true);
        if (window != null && window.Shown)
        {
            window.HackingBanner.HighlightProgram(this.guiProgram);
        }
    }

    private void OnMouseLeaveCb(GameObject obj = null)
    {
        ScanOverlayWindow window = Gui.GuiService.GetWindow<ScanOverlayWindow>(true);
        if (window != null && window.Shown)
        {
            window.HackingBanner.HighlightProgram(null);
        }
    }

    private void OnHintCb(GameObject obj = null)
    {
        // Only an active hint reacts: it toggles the scan view and then activates the hint.
        if (this.HintButton.IsActive())
        {
            Gui.GuiGameWindowService.ToggleScanView();
            this.HintButton.ActivateHint();
        }
    }
}
