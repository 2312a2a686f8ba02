/*
 * Sizes and places a circle relative to screen height. The diameter is twice RadiusPercentage of
 * the height, vertical centering is done on the parent, and the horizontal center uses a 16:9
 * width derived from the height.
 */
using UnityEngine;

public class OutGameCircle : GuiBehaviour
{
	public float CenterXPercentage;

	public float RadiusPercentage;

	public float GetCenterX()
	{
		// For a 1080-pixel-high screen and 0.5, center X is 1080 × 0.5 × 16 / 9 = 960.
		return (float)Screen.height * CenterXPercentage * 16f / 9f;
	}

	public float GetCenterY()
	{
		return (float)Screen.height * 0.5f;
	}

	public float GetRadius()
	{
		return (float)Screen.height * RadiusPercentage;
	}

	public void Draw()
	{
		base.AgeTransform.Width = GetRadius() * 2f;
		base.AgeTransform.Height = GetRadius() * 2f;
		base.AgeTransform.CenterX = GetCenterX();
		base.AgeTransform.CenterOnParentVertically();
		base.AgeTransform.ComputeExtents();
	}
}
