/*
 * Draws one unlock as a circle placed around a centre. Bind sets the icon, colours and tooltip and
 * shows the item, and SetRadialPosition sizes and places it. Where the item overlaps a container
 * circle, SetRadialPosition also trims the subcategory arc. Unbind hides the item and releases its
 * tooltip data.
 */
using UnityEngine;

public class UnlockableItem : GuiBehaviour
{
	public AgePrimitiveSector Background;

	public AgePrimitiveImage UnlockCategory;

	public AgePrimitiveArc UnlockSubcategory;

	public void Bind(GuiUnlock guiUnlock, ICostResolutionContext costResolutionContext)
	{
		base.AgeTransform.Visible = true;
		this.UnlockCategory.Image = guiUnlock.CategoryIcon;
		this.UnlockCategory.TintColor = guiUnlock.CategoryColor;
		this.UnlockSubcategory.TintColor = guiUnlock.SubCategoryColor;
		this.UnlockSubcategory.MinAngle = 0f;
		this.UnlockSubcategory.MaxAngle = 360f;
		if (this.Background != null)
		{
			this.Background.AgeTransform.Visible = false;
		}
		AgeTooltip ageTooltip = base.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.Class = guiUnlock.TooltipClass;
			ageTooltip.Target = guiUnlock;
			ageTooltip.Context = costResolutionContext;
		}
	}

	public void SetRadialPosition(float unlockCircleRadius, float containerCircleRadius, float distance, float angle, float centerX, float centerY)
	{
		base.AgeTransform.Width = 2f * unlockCircleRadius;
		base.AgeTransform.Height = 2f * unlockCircleRadius;
		// Angle 0 puts the item's centre at centerY - distance, and angle 90 puts it at centerX +
		// distance.
		float itemCenterX = centerX + distance * Mathf.Cos(0.0174532924f * (90f - angle));
		float itemCenterY = centerY - distance * Mathf.Sin(0.0174532924f * (90f - angle));
		base.AgeTransform.X = itemCenterX - unlockCircleRadius;
		base.AgeTransform.Y = itemCenterY - unlockCircleRadius;
		// The full ring is kept when the circles do not cross: either the item lies wholly outside
		// the container or its centre lies inside it.
		if (unlockCircleRadius + containerCircleRadius <= distance || distance <= containerCircleRadius)
		{
			this.UnlockSubcategory.MinAngle = 0f;
			this.UnlockSubcategory.MaxAngle = 360f;
		}
		else
		{
			float unlockRadius = unlockCircleRadius;
			float containerRadius = containerCircleRadius;
			// This is the distance from the item's centre to the chord through the two circle
			// intersections. With radii 10 and 50 at distance 55 it is 625/110 ≈ 5.68, the half
			// chord is ≈ 8.23, and the half angle is ≈ 55.4°.
			float chordDistance = (unlockRadius * unlockRadius - containerRadius * containerRadius + distance * distance) / (2f * distance);
			float halfChord = Mathf.Sqrt(unlockRadius * unlockRadius - chordDistance * chordDistance);
			float halfAngleRadians = Mathf.Abs(Mathf.Asin(halfChord / unlockRadius));
			float halfAngle = halfAngleRadians * 57.29578f;
			// baseAngle points from the item back toward the centre, so the arc runs from
			// baseAngle + halfAngle round to baseAngle - halfAngle + 360, leaving a gap of twice
			// halfAngle facing the container.
			float baseAngle = Mathf.Repeat(angle + 180f, 360f);
			this.UnlockSubcategory.MinAngle = baseAngle + halfAngle;
			this.UnlockSubcategory.MaxAngle = baseAngle - halfAngle + 360f;
		}
	}

	public void Unbind()
	{
		base.AgeTransform.Visible = false;
		this.UnlockCategory.Image = null;
		AgeTooltip ageTooltip = base.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			ageTooltip.ReleaseData();
		}
	}
}
