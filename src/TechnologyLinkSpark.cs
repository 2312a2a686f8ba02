/*
 * Moves a small tinted image along a link's four path points. Bind writes the points into two
 * modifier items, sizes the image through the zoom-bound multiplier and hides it. Animate shows
 * the image and starts the modifiers, and a coroutine hides and resets it after SparkDuration.
 * Setting either modifier-target property repositions the image at once.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class TechnologyLinkSpark : GuiBehaviour
{
	public const float SparkNormalizedSize = 4;
	public const float SparkDuration = 1;

	public AgePrimitiveImage SparkImage;
	public AgeModifierSet SparkModifier;
	public GuiValueObserverMultiplier SparkMultiplier;
	private float currentSparkAngle;
	private float currentSparkRadius;
	private bool animating;

	[AgeModifierTarget]
	public float CurrentSparkAngle
	{
		get
		{
			return this.currentSparkAngle;
		}
		set
		{
			this.currentSparkAngle = value;
			this.PositionSpark();
		}
	}

	[AgeModifierTarget]
	public float CurrentSparkRadius
	{
		get
		{
			return this.currentSparkRadius;
		}
		set
		{
			this.currentSparkRadius = value;
			this.PositionSpark();
		}
	}

	public void Bind(Color color, float[] angles, float[] radiuses, GuiValueController zoomController)
	{
		this.SparkImage.TintColor = color;
		this.SparkMultiplier.Bind(zoomController);

		this.AgeTransform.Visible = false;

		this.SparkMultiplier.NormalizedWidth = SparkNormalizedSize;
		this.SparkMultiplier.NormalizedHeight = SparkNormalizedSize;

		for (int i = 0; i < angles.Length; ++i)
		{
			this.SparkModifier.ModifierItems[0].SetValue(i, angles[i]);
			this.SparkModifier.ModifierItems[1].SetValue(i, radiuses[i]);
		}
		this.SparkModifier.ModifierItems[0].Duration = SparkDuration;
		this.SparkModifier.ModifierItems[1].Duration = SparkDuration;
		this.SparkModifier.ModifierItems[2].Duration = SparkDuration;

		this.SparkModifier.ResetModifiers(true, false);
	}

	public void Unbind()
	{
		this.SparkMultiplier.Unbind();
	}


	public void Animate()
	{
		// The animating flag covers the gap between the modifiers finishing and HideSpark running.
		// Calling Animate every frame therefore starts a new run only after the previous one has
		// been hidden and reset.
		if (!this.SparkModifier.ModifiersRunning && !this.animating)
		{
			this.AgeTransform.Visible = true;

			this.SparkModifier.StartModifiers(true);
			this.animating = true;

			StartCoroutine(this.HideSpark(SparkDuration));
		}
	}

	private IEnumerator HideSpark(float duration)
	{
		yield return new WaitForSeconds(duration);

		this.AgeTransform.Visible = false;
		this.SparkModifier.ResetModifiers(true, true);
		this.animating = false;
	}

	private void PositionSpark()
	{
		float centerX = 391;
		float centerY = 391;

		// Angles are degrees clockwise from the top, with Y growing downward. Angle 0 with radius
		// 1 gives (391, 0), and angle 90 gives (782, 391).
		float angle = Mathf.PI / 180 * (90 - this.currentSparkAngle);
		float sparkX = centerX + this.currentSparkRadius * 782 / 2 * Mathf.Cos(angle);
		float sparkY = centerY - this.currentSparkRadius * 782 / 2 * Mathf.Sin(angle);

		// Shifting by 2, half of SparkNormalizedSize, centres the 4-unit image on the point.
		sparkX -= 2;
		sparkY -= 2;

		this.SparkMultiplier.NormalizedX = sparkX;
		this.SparkMultiplier.NormalizedY = sparkY;
	}
}
