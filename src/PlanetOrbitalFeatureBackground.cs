/*
 * Places an orbital feature around the centre of its parent: a radial line at the given angle, the
 * OrbitalGroup at maxRadius on that line, and the host centred on the OrbitalGroup. Radii are
 * fractions of the parent's half width and half height, so 1 reaches the parent's edge.
 */
using UnityEngine;


public class PlanetOrbitalFeatureBackground : GuiBehaviour
{
	public AgePrimitiveLineRadial Line;

	public AgeTransform OrbitalGroup;

	public AgePrimitiveArc Circle;

	public AgePrimitiveSector Disk;

    public void Bind(float minRadius, float maxRadius, float angle, AgeTransform host)
	{
		this.Line.Angle = angle;
		this.Line.MinRadius = minRadius;
		// The line is shortened by the group's width as a fraction of the parent's width, so it
		// ends before the group: a 40-wide group in a 400-wide parent takes 0.1 off.
		this.Line.MaxRadius = maxRadius - this.OrbitalGroup.Width / base.AgeTransform.Parent.Width;
		float centerX = base.AgeTransform.Parent.CenterX;
		float centerY = base.AgeTransform.Parent.CenterY;
		float radiusX = base.AgeTransform.Parent.Width * 0.5f * maxRadius;
		float radiusY = base.AgeTransform.Parent.Height * 0.5f * maxRadius;
		// 0.0174532924 converts degrees to radians; 90 - angle puts angle 0 at offset (0,
		// -radiusY) and angle 90 at (+radiusX, 0). With a 400-wide parent and maxRadius 0.8,
		// radiusX is 160, so angle 90 gives X = centerX + 160.
		this.OrbitalGroup.X = centerX + radiusX * Mathf.Cos((90f - angle) * 0.0174532924f);
		// Shifting by half the size centres the group on the computed point rather than placing
		// its corner there.
		this.OrbitalGroup.X = this.OrbitalGroup.X - 0.5f * this.OrbitalGroup.Width;
		this.OrbitalGroup.Y = centerY - radiusY * Mathf.Sin((90f - angle) * 0.0174532924f);
		this.OrbitalGroup.Y = this.OrbitalGroup.Y - 0.5f * this.OrbitalGroup.Height;
		// Puts the host's centre on the group's centre.
		host.X = this.OrbitalGroup.X + 0.5f * this.OrbitalGroup.Width - 0.5f * host.Width;
		host.Y = this.OrbitalGroup.Y + 0.5f * this.OrbitalGroup.Height - 0.5f * host.Height;
	}
}
