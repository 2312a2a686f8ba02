/*
 * Shows one remains entry with icon, title and description, hiding itself for definitions marked
 * as visible in the system overview, and gives its decorative curve a random end offset when
 * created.
 */
using System;
using Cyrotor;
using UnityEngine;
public class PlanetRemainsItem : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Title;

	public AgePrimitiveLabel Description;

	public AgePrimitiveCurve Curve;

    public void Refresh(Remains remains)
    {
        // Hidden when the definition is visible in the system overview, and then nothing else is
        // updated.
        base.AgeTransform.Visible = !remains.Definition.VisibleInSystemOverview;
        if (!base.AgeTransform.Visible)
        {
            return;
        }

        Icon.Image = Gui.GetTexture(remains.Definition.Name, Gui.ImageSize.Medium, null);
        Title.Text = Gui.GetTitle(remains.Definition.Name);
        Description.Text = remains.GetDescription();
        // The item's height follows the description's height plus its top margin.
        base.AgeTransform.Height = this.Description.AgeTransform.Height + this.Description.AgeTransform.PixelMarginTop;
    }

    protected override void Awake()
    {
        base.Awake();

        // The last curve point moves by up to 20% of its own x and y, each drawn separately: (100,
        // 50) ends between (80, 40) and (120, 60).
        AgePrimitiveCurve.CurvePoint pointAt = this.Curve.GetPointAt(this.Curve.PointCount - 1);
        Vector2 vector = new Vector2(pointAt.Position.x * UnityEngine.Random.Range(-0.2f, 0.2f), pointAt.Position.y * UnityEngine.Random.Range(-0.2f, 0.2f));
        this.Curve.SetPointPositionAt(this.Curve.PointCount - 1, pointAt.Position + vector);
    }
}
