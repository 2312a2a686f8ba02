/*
 * Draws one political trend as a polyline over the widget and places an icon with a tooltip at the
 * line's last point. Bind spreads the samples evenly from x 0 to 1, stores each y as one minus the
 * value, and pads up to maxSamples by repeating the last point before animating to the new shape.
 * If no sample is above zero, Unbind hides the curve and the icon instead.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SupportHistoryCurve : GuiBehaviour
{
    public AgeTransform PoliticsGroup;

    public AgePrimitiveImage PoliticsImage;

    public AgeTooltip PoliticsTooltip;

    public AgePrimitivePolyline Polyline;

    public float AnimationDuration = 0.4f;

    public void Bind(GuiPolitics guiPolitics, float[] values, AgeTransform anchor, int maxSamples)
    {
        // Computes this widget's extents before its Width and Height are read below.
        base.AgeTransform.ComputeExtents(0, 0);

        // Stays true only when every sample is zero or below, which is the case that hides the
        // curve.
        bool visible = true;
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] > 0)
            {
                visible = false;
            }
        }

        if (!visible)
        {
            this.Polyline.AgeTransform.Visible = true;
            this.PoliticsGroup.Visible = true;

            this.Polyline.Resize(maxSamples);
            Vector2[] points = this.Polyline.Points;
            float currentX = 0;
            // Spacing that puts the first sample at x 0 and the last at 1. Five values give a step
            // of 0.25.
            float xMove = 1.0f / (values.Length - 1);

            for (int i = 0; i < values.Length; i++)
            {
                points[i].x = currentX;
                points[i].y = 1.0f - values[i];
                currentX += xMove;
            }

            // Points beyond the samples copy the last sample, so the extra vertices collapse onto
            // it.
            if (values.Length > 0 && values.Length < maxSamples)
            {
                for (int j = values.Length; j < maxSamples; j++)
                {
                    points[j].x = points[(values.Length - 1)].x;
                    points[j].y = points[(values.Length - 1)].y;
                }
            }

            this.Polyline.ApplyPoints(maxSamples, this.AnimationDuration);
            this.Polyline.PolylineRenderer.Color = guiPolitics.Color;
            // The icon sits right of the last point, offset by two pixels scaled by the current
            // upscale factor.
            this.PoliticsGroup.X = points[values.Length - 1].x * base.AgeTransform.Width + 2.0f * AgeUtils.CurrentUpscaleFactor();
            // Simplifies to y times height minus half the icon height. A height of 100 and y of
            // 0.2 give 20 minus half the icon height.
            this.PoliticsGroup.Y = base.AgeTransform.Height - (1.0f - points[values.Length - 1].y) * base.AgeTransform.Height - this.PoliticsGroup.Height * 0.5f;

            this.PoliticsImage.TintColor = guiPolitics.Color;
            this.PoliticsImage.Image = guiPolitics.GetImage(Gui.ImageSize.Small);

            this.PoliticsTooltip.Content = guiPolitics.Name;
            this.PoliticsTooltip.Class = guiPolitics.TooltipClass;
            this.PoliticsTooltip.Target = guiPolitics;
            this.PoliticsTooltip.Context = Gui.PlayerEmpire;
            this.PoliticsTooltip.Anchor = anchor;
        }
        else
        {
            this.Unbind();
        }
    }

    public void Unbind()
    {
        this.Polyline.AgeTransform.Visible = false;
        this.PoliticsTooltip.ReleaseData();
        this.PoliticsGroup.Visible = false;
    }
}
