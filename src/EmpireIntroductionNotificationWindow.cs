/*
 * Introduces the player's own empire with three parts: an animated faction portrait when the model
 * loads, a description revealed by a typewriter modifier, and an info panel bound to the player's
 * empire that a toggle shows and hides. The typewriter plays on the first show only; later shows
 * jump the text to its end. Refresh sizes the description group to its content up to a cap, and
 * OnEndHide unbinds the portrait and the info panel.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Represents a <see cref="NotificationWindow"/> that handles <see cref="NotificationEmpireIntroduction"/>
/// </summary>
[OptionalRegisteredGuiElementAttribute]
public class EmpireIntroductionNotificationWindow : NotificationWindow
{
    public AgeControlScrollView DescriptionScrollView;

    public AgeTransform DescriptionGroup;

    public AnimatedPortraitDisplay PortraitDisplay;

    public AgeControlToggle EmpireInfoToggle;

    public NegotiationEmpireInfoPanel EmpireInfoPanel;

    /// <summary>
    /// Start delay given to the next label in ConfigureModifier; it is reset to 0 on each show and
    /// raised by increment after each use.
    /// </summary>
    private float delay;

    private float increment = 0.2f;

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.delay = 0;

        this.EmpireInfoPanel.Bind(Gui.PlayerGuiEmpire);

        // When the panel is hidden, the toggle's modifiers are reset so the toggle's look matches
        // the hidden panel.
        if (!this.EmpireInfoPanel.Visible)
        {
            this.EmpireInfoToggle.AgeTransform.ResetAllModifiers(true, false, true);
        }

        this.RefreshPortrait();
        this.RefreshNow();

        AgeModifierTypewriter typeWriter = this.NotificationDescription.GetComponent<AgeModifierTypewriter>();

        if (this.FirstShow)
        {
            typeWriter.StartAnimation();
        }
        else
        {
            // Later shows skip the animation: the typewriter jumps to its end, and the label's
            // line and character markers are set to -1 before the text is recomputed.
            typeWriter.ResetToEnd();
            typeWriter.ControlLabel.CurrentLine = -1;
            typeWriter.ControlLabel.CurrentCharInLine = -1;
            typeWriter.ControlLabel.ComputeText();
        }
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        this.PortraitDisplay.Unbind();
        this.EmpireInfoPanel.Unbind();
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.DescriptionScrollView.VirtualArea.ArrangeChildren(false);

        AgeTransform transform = this.DescriptionScrollView.AgeTransform;

        // The height is the scroll content plus the scroll view's top and bottom margins, capped
        // at 120 scaled pixels. At upscale 1, content of 80 with margins of 10 and 10 gives 100,
        // while content of 200 gives 120.
        this.DescriptionGroup.Height = Mathf.Min(120f * AgeUtils.CurrentUpscaleFactor(), this.DescriptionScrollView.VirtualArea.Height + transform.PixelMarginTop + transform.PixelMarginBottom);

        this.DescriptionGroup.Parent.ArrangeChildren(false);

        if (this.FirstShow)
        {
            // The typewriter is set up only on the first show, which matches OnBeginShow playing
            // the animation only then.
            this.ConfigureModifier(this.NotificationDescription);
        }
    }

    private void RefreshPortrait()
    {
        UnityEngine.GameObject modelInstance = Gui.PlayerGuiEmpire.GuiFaction.LoadModel(false);
        if (modelInstance != null)
        {
            bool useOwnerMaterial = true;

            this.PortraitDisplay.AgeTransform.Visible = true;
            this.PortraitDisplay.Bind(modelInstance, null, useOwnerMaterial, true, null, Gui.PlayerEmpire, Gui.PlayerEmpire);
            this.NotificationImage.AgeTransform.Visible = false;
        }
        else
        {
            this.PortraitDisplay.AgeTransform.Visible = false;
            this.NotificationImage.AgeTransform.Visible = true;
        }
    }

    private void OnEmpireInfoCb(GameObject obj = null)
    {
        if (this.EmpireInfoToggle.State)
        {
            this.EmpireInfoPanel.Show();
            this.EmpireInfoToggle.AgeTransform.StartAllModifiers(true, false);
        }
        else
        {
            this.EmpireInfoPanel.Hide();
            this.EmpireInfoToggle.AgeTransform.StartAllModifiers(false);
        }
    }

    private void ConfigureModifier(AgePrimitiveLabel label)
    {
        AgeModifierTypewriter mod = label.GetComponent<AgeModifierTypewriter>();
        // Uses the label's text with a speed argument of 50. Each call staggers the start by
        // increment, so successive labels would start at 0, 0.2 and 0.4.
        mod.SetupModifier(label.Text, 0, 50f);
        mod.StartDelay = this.delay;
        this.delay += this.increment;
    }

    /// <summary>
    /// Shows the full description at once, the same way later shows do in OnBeginShow; the label's
    /// markers are reset even when no typewriter is attached.
    /// </summary>
    private void OnQuickShowTextCb()
    {
        AgeModifierTypewriter typeWriter = this.NotificationDescription.GetComponent<AgeModifierTypewriter>();

        if (typeWriter != null)
        {
            typeWriter.ResetToEndAndUpdate();
        }
        this.NotificationDescription.CurrentLine = -1;
        this.NotificationDescription.CurrentCharInLine = -1;
        this.NotificationDescription.ComputeText();
    }
}
