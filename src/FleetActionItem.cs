/*
 * Drives one fleet action entry: it sizes the entry and its icon, fits the execution and duration
 * labels to their text, starts and stops its blink and highlight modifiers, and enables or
 * disables its controls together while attaching failure hints. IsEnabled holds the value of the
 * last SetEnable call.
 */
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using UnityEngine;

public class FleetActionItem : GuiBehaviour
{
    public AgeControlToggle Toggle;

    public AgeControlButton Button;

    public AgePrimitiveLabel CostLabel;

    public AgePrimitiveImage IconImage;

    public AgeTransform OnGoingGroup;

    public AgeTransform ActionPointGroup;

    public AgeTransform ExecutionStockGroup;

    public AgePrimitiveLabel ExecutionStockLabel;

    public AgeTransform DurationGroup;

    public AgePrimitiveLabel DurationLabel;

    public AgeModifierSet ButtonBlink;

    public AgeTransform ButtonHighlight;

    public bool IsEnabled
    {
        get;
        private set;
    }

    /// <summary>
    /// The icon is height minus iconSpacing tall and twice as wide, offset by half each size to
    /// center it; e.g. height 40 and spacing 8 give a 32 by 64 icon offset -16 top and -32 left.
    /// </summary>
    public void Resize(float width, float height, float iconSpacing)
    {
        base.AgeTransform.Width = width;
        base.AgeTransform.Height = height;
        this.IconImage.AgeTransform.Height = height - iconSpacing;
        this.IconImage.AgeTransform.PixelOffsetTop = -0.5f * this.IconImage.AgeTransform.Height;
        this.IconImage.AgeTransform.Width = 2f * this.IconImage.AgeTransform.Height;
        this.IconImage.AgeTransform.PixelOffsetLeft = -0.5f * this.IconImage.AgeTransform.Width;
    }

    /// <summary>
    /// Measures the text with the label's font, size and caps setting, then adds the label's
    /// margins so the group fits the text.
    /// </summary>
    public void SetExecutionLabel(string text)
    {
        float textWidth = this.ExecutionStockLabel.Font.ComputeTextWidth(text, this.ExecutionStockLabel.UsedSize, this.ExecutionStockLabel.ForceCaps, false);
        this.ExecutionStockGroup.Width = textWidth + this.ExecutionStockLabel.AgeTransform.PixelMarginLeft + this.ExecutionStockLabel.AgeTransform.PixelMarginRight;
        this.ExecutionStockLabel.Text = text;
    }

    public void SetDurationLabel(string text, string tooltipContent)
    {
        float textWidth = this.DurationLabel.Font.ComputeTextWidth(text, this.DurationLabel.UsedSize, this.DurationLabel.ForceCaps, false);
        this.DurationGroup.Width = textWidth + this.DurationLabel.AgeTransform.PixelMarginLeft + this.DurationLabel.AgeTransform.PixelMarginRight;
        this.DurationLabel.Text = text;
        this.DurationLabel.AgeTransform.AgeTooltip.Content = tooltipContent;
    }

    /// <summary>
    /// Turning on sets auto-trigger only when the blink is not already running; turning off clears
    /// it and restores alpha to 1.
    /// </summary>
    public void ToggleButtonBlink(bool toggle)
    {
        if (this.ButtonBlink != null && this.ButtonBlink.ModifierItems.Length > 0)
        {
            if (!toggle || (toggle && !this.ButtonBlink.ModifiersRunning))
            {
                for (int i = 0; i < this.ButtonBlink.ModifierItems.Length; i++)
                {
                    this.ButtonBlink.ModifierItems[i].AutoTrigger = toggle;
                }
            }
            if (!toggle)
            {
                this.ButtonBlink.AgeTransform.Alpha = 1f;
            }
        }
    }

    /// <summary>
    /// Failure hints go to the button when it is visible, otherwise to a visible toggle; a null or
    /// empty list leaves hints untouched.
    /// </summary>
    public void SetEnable(bool enable, List<FailureInfo> failureInfos = null)
    {
        this.IsEnabled = enable;
        this.Button.Enable = enable;
        this.Toggle.Enable = enable;
        this.IconImage.AgeTransform.Enable = enable;
        this.DurationGroup.Enable = enable;
        if (failureInfos != null && failureInfos.Count > 0)
        {
            if (this.Button.Visible)
            {
                Gui.FormatButtonHint(this.Button.AgeTransform, failureInfos, true, base.AgeTransform.AgeTooltip);
            }
            else if (this.Toggle.Visible)
            {
                Gui.FormatButtonHint(this.Toggle.AgeTransform, failureInfos, true, base.AgeTransform.AgeTooltip);
            }
        }
    }

    /// <summary>
    /// Resetting before starting makes each call replay the highlight from its beginning.
    /// </summary>
    public void Highlight()
    {
        this.ButtonHighlight.ResetAllModifiers(true, true, false);
        this.ButtonHighlight.StartAllModifiers(true, true);
    }
}
