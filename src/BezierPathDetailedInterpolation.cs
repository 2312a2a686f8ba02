/*
 * SetConstructionParameters stores a copy of the control points and settings. BuildCurve must then
 * be called, since GetCurvePositionAndRotation reads only the samples it produced; changing the
 * parameters without rebuilding leaves the old samples in use. Sampling stores each point with the
 * chord length covered up to it, and a query interpolates between the two samples that bracket the
 * distance asked for.
 */
using Cyrotor.Serialization;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Bezier curve through its control points, sampled every Precision of the curve parameter so
/// that a position can be asked by distance along the curve.
/// </summary>
public class BezierPathDetailedInterpolation
{
	/// <summary>
	/// Kept in step with sampleDistances: entry i is the point whose cumulative length is
	/// sampleDistances[i].
	/// </summary>
	private readonly List<Vector3> samples = new List<Vector3>();

	private readonly List<float> sampleDistances = new List<float>();

	public BezierPathDetailedInterpolation()
	{
		this.ControlPoints = new List<SerializableVector3>();
	}

	public List<SerializableVector3> ControlPoints { get; private set; }

	public float Precision { get; private set; }

	public Quaternion StartRotation { get; private set; }

	public Quaternion FinalRotation { get; private set; }

	public float CurveLength { get; private set; }

	public bool AreConstructionParametersValid
	{
		get
		{
			// BuildCurve leaves the curve empty unless there are at least two points and Precision
			// lies in (0, 1].
			return this.ControlPoints.Count >= 2 && this.Precision > 0f && this.Precision <= 1f;
		}
	}

	public void SetConstructionParameters(List<SerializableVector3> controlPoints, float precision, Quaternion startRotation, Quaternion finalRotation)
	{
		this.ControlPoints = (controlPoints != null) ? new List<SerializableVector3>(controlPoints) : new List<SerializableVector3>();
		this.Precision = precision;
		this.StartRotation = startRotation;
		this.FinalRotation = finalRotation;
	}

	public void BuildCurve()
	{
		this.samples.Clear();
		this.sampleDistances.Clear();
		this.CurveLength = 0f;
		if (!this.AreConstructionParametersValid)
		{
			return;
		}

		// Example: Precision 0.3 gives 4 steps and samples at 0, 0.3, 0.6, 0.9 and 1 (1.2
		// clamped), five in all.
		int steps = Mathf.CeilToInt(1f / this.Precision);
		for (int i = 0; i <= steps; i++)
		{
			Vector3 point = this.Evaluate(Mathf.Min(1f, i * this.Precision));
			if (i > 0)
			{
				// CurveLength is the sum of straight chords between samples, so a coarser
				// Precision gives a shorter length.
				this.CurveLength += (point - this.samples[i - 1]).magnitude;
			}
			this.samples.Add(point);
			this.sampleDistances.Add(this.CurveLength);
		}
	}

	/// <summary>
	/// The point at the given distance along the curve, facing along the curve; the start and final
	/// rotations are used at the two ends.
	/// </summary>
	public void GetCurvePositionAndRotation(float distance, ref Vector3 position, ref Quaternion rotation)
	{
		// Before a valid BuildCurve, position and rotation are left as passed in.
		if (this.samples.Count == 0)
		{
			return;
		}
		if (distance <= 0f)
		{
			position = this.samples[0];
			rotation = this.StartRotation;
			return;
		}
		if (distance >= this.CurveLength)
		{
			position = this.samples[this.samples.Count - 1];
			rotation = this.FinalRotation;
			return;
		}

		int index = 1;
		// Starts at 1 so that index - 1 is valid, and stops at the first sample whose distance
		// reaches the one wanted.
		while (index < this.sampleDistances.Count - 1 && this.sampleDistances[index] < distance)
		{
			index++;
		}
		float segmentLength = this.sampleDistances[index] - this.sampleDistances[index - 1];
		// Repeated control points can give zero-length segments; those use ratio 0 rather than
		// dividing by zero.
		float ratio = (segmentLength > 0f) ? (distance - this.sampleDistances[index - 1]) / segmentLength : 0f;
		position = Vector3.Lerp(this.samples[index - 1], this.samples[index], ratio);
		Vector3 direction = this.samples[index] - this.samples[index - 1];
		// When the two samples coincide, the rotation is left as passed in.
		if (direction.sqrMagnitude > 0f)
		{
			rotation = Quaternion.LookRotation(direction, Vector3.up);
		}
	}

	// De Casteljau's construction over all the control points.
	private Vector3 Evaluate(float t)
	{
		// Works on a fresh array so ControlPoints stay unchanged. Each call costs about n²
		// interpolations for n control points.
		Vector3[] points = new Vector3[this.ControlPoints.Count];
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = this.ControlPoints[i];
		}
		for (int level = points.Length - 1; level > 0; level--)
		{
			for (int i = 0; i < level; i++)
			{
				points[i] = Vector3.Lerp(points[i], points[i + 1], t);
			}
		}
		return points[0];
	}
}
