/*
 * Draws a circular rating split into three sectors: efficiency, potential and empty. The circle is
 * divided evenly by threshold lines. Bind must run before Refresh, because it creates the lines
 * whose angles Refresh reads.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class StarSystemManagementScanViewItemRating : GuiBehaviour
{
	public AgePrimitiveSector EmptySector;
	public AgePrimitiveSector PotentialSector;
	public AgePrimitiveSector EfficiencySector;
	public AgeTransform ThresholdsGroup;
	public Transform ThesholdModel;
	public AgePrimitiveImage Icon;
	private AgePrimitiveLineRadial[] thresholdsLines;
	private float[] thresholds;

	public bool Bound { get; private set; }

	public void Bind(float[] thresholds)
	{
		this.thresholds = thresholds;
		// thresholdsLines is sized before RefreshChildrenArray fills it through RefreshThresholds.
		this.thresholdsLines = new AgePrimitiveLineRadial[thresholds.Length];

		this.ThresholdsGroup.ReserveChildren(this.thresholds.Length, this.ThesholdModel, "Threshold");
		this.ThresholdsGroup.RefreshChildrenArray(this.thresholds, RefreshThresholds);

		this.Bound = true;
	}

	public void Unbind()
	{
		this.thresholds = null;
		this.Bound = false;
	}

	/// <summary>
	/// The default potential of float.MaxValue exceeds every threshold, so the potential sector
	/// runs to 360.
	/// </summary>
	public void Refresh(float efficiency, float potential = float.MaxValue)
	{
		float efficiencyMaxAngle = 0f;
		float potentialAngleMax = 0f;
		for (int i = 0; i < this.thresholds.Length; i++)
		{
			// Segment i ends where line i + 1 starts, and the last segment ends at 360. For
			// example, the thresholds 0, 10 and 20 put lines at 0, 120 and 240, so an efficiency
			// of 15 fills up to 240.
			float thresholdAngle = (i < (this.thresholds.Length - 1)) ? this.thresholdsLines[i + 1].Angle : 360f;

			if (efficiency > this.thresholds[i])
			{
				efficiencyMaxAngle = thresholdAngle;
			}

			if (potential > this.thresholds[i])
			{
				potentialAngleMax = thresholdAngle;
			}
		}

		this.EfficiencySector.MinAngle = 0f;
		this.EfficiencySector.MaxAngle = efficiencyMaxAngle;

		// The sectors are laid end to end: efficiency from 0, potential after it, and empty from
		// the potential's end to 360.
		this.PotentialSector.MinAngle = efficiencyMaxAngle;
		this.PotentialSector.MaxAngle = potentialAngleMax;

		this.EmptySector.MinAngle = potentialAngleMax;
		this.EmptySector.MaxAngle = 360f;
	}

	private void RefreshThresholds(AgeTransform child, float value, int index)
	{
		this.thresholdsLines[index] = child.GetComponent<AgePrimitiveLineRadial>();
		// The lines are spaced evenly by index. For example, with 4 thresholds, index 1 sits at 90
		// degrees.
		this.thresholdsLines[index].Angle = ((float)index / (float)this.thresholds.Length) * 360f;
	}
}
