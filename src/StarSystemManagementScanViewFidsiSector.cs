/*
 * Draws one FIDSI sector as a filled wedge with two radial edge lines and an inner and an outer
 * arc. The MinRadius and Color setters pass their value on to several primitives, and Refresh sets
 * all the angles together.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class StarSystemManagementScanViewFidsiSector : GuiBehaviour
{
	public AgePrimitiveSector FillingSector;
	public AgePrimitiveLineRadial StartLine;
	public AgePrimitiveLineRadial StopLine;
	public AgePrimitiveArc InnerArc;
	public AgePrimitiveArc OuterArc;

	/// <summary>
	/// OuterArc's radius is not set here, so only the inner edge follows MinRadius.
	/// </summary>
	public float MinRadius
	{
		set
		{
			this.FillingSector.MinRadius = value;
			this.StartLine.MinRadius = value;
			this.StopLine.MinRadius = value;
			this.InnerArc.Radius = value;
		}
	}

	public Color Color
	{
		set
		{
			this.FillingSector.TintColor = value;
			this.StartLine.TintColor = value;
			this.StopLine.TintColor = value;
			this.InnerArc.TintColor = value;
			this.OuterArc.TintColor = value;
		}
	}

	public void Refresh(float minAngle, float maxAngle)
	{
		this.FillingSector.MinAngle = minAngle;
		this.FillingSector.MaxAngle = maxAngle;
		this.StartLine.Angle = minAngle;
		this.StopLine.Angle = maxAngle;
		this.InnerArc.MinAngle = minAngle;
		this.InnerArc.MaxAngle = maxAngle;
		this.OuterArc.MinAngle = minAngle;
		this.OuterArc.MaxAngle = maxAngle;
		// The sector is hidden when its angular span is at most float.Epsilon, for example when
		// both angles are equal.
		this.AgeTransform.Visible = (maxAngle - minAngle) > float.Epsilon;
	}
}
