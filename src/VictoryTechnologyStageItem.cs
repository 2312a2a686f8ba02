/*
 * Lays out the victory technology stage on the radial tree. It places the victory sector group,
 * the unlock progress markers, a separator and two short locked arcs around the stage's minimum
 * angle, which serves as its center. Blend stores the transparency and previous-unlocked state
 * that RefreshBottomLockedArcs reads later. Controllers registered through BindHighlightToQuadrant
 * drive RefreshHighlight, which fades the highlight sector, stage name, unlock progress and
 * separator together.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

public class VictoryTechnologyStageItem : BaseTechnologyStageItem
{
	// Constants
	public const float BottomLockedArcAngle = 8.32f;
	public const float VictoryGroupNormalizedSize = 102f;

	// Members
	public AgeTransform VictoryHighlightSector;
	public AgeTransform UnlockProgressSeparator;
	public AgePrimitiveArc BottomLockedArcLeft;
	public AgePrimitiveArc BottomLockedArcRight;
	public float VictoryGroupRadiusOffset = 0.1f;
	public GuiValueObserverMultiplier VictorySectorGroup;
	public AgePrimitiveSector VictoryBackgroundSector;
	private List<string> adjacentQuadrantsCountPropertyNames = new List<string>();
	private List<GuiValueController> adjacentQuadrantsTransparencyControllers = new List<GuiValueController>();
	/// <summary>
	/// Maps each unlock progress marker to its unlock count index; Bind uses it to place index 0 on
	/// one side of the center and the rest on the other.
	/// </summary>
	private Dictionary<TechnologyStageUnlockProgress, int> unlockCountIndexByUnlockProgressItem = new Dictionary<TechnologyStageUnlockProgress, int>();
	private float currentTransparency;
	private bool previousUnlocked;

	// Properties
	public override float CenterAngle
	{
		get
		{
			return this.MinAngle;
		}
	}

	// Methods
	public override void Bind(GuiTechnologyStage guiTechnologyStage, float minRadius, float maxRadius, float minAngle, float maxAngle, float viewportNormalizedSize, GuiValueController zoomController, AgeTransform highlightFrame)
	{
		// Cleared before base.Bind, because BindUnlockProgress uses Dictionary.Add, which throws
		// if a marker is already a key.
		this.unlockCountIndexByUnlockProgressItem.Clear();
		base.Bind(guiTechnologyStage, minRadius, maxRadius, minAngle, maxAngle, viewportNormalizedSize, zoomController, highlightFrame);

		this.adjacentQuadrantsCountPropertyNames.Clear();
		for (int unlockCountIndex = 0; unlockCountIndex < guiTechnologyStage.TechnologyStageDefinition.UnlockCounts.Length; ++unlockCountIndex)
		{
			TechnologyStageDefinition.UnlockCount unlockCount = guiTechnologyStage.TechnologyStageDefinition.UnlockCounts[unlockCountIndex];
			this.adjacentQuadrantsCountPropertyNames.Add(unlockCount.CountPropertyName.ToString());
		}

		// With CenterAngle 30 and angleSpread 5, index-0 markers land at 35, 40, ... and the
		// others at 25, 20, ...; the center itself is left for the separator.
		float currentPositiveAngle = this.CenterAngle + this.angleSpread;
		float currentNegativeAngle = this.CenterAngle - this.angleSpread;
		foreach(KeyValuePair<TechnologyStageUnlockProgress,int> kvp in this.unlockCountIndexByUnlockProgressItem)
		{
			float angle;
			if(kvp.Value == 0)
			{
				angle = currentPositiveAngle;
				currentPositiveAngle +=  this.angleSpread;
			}
			else
			{
				angle = currentNegativeAngle;
				currentNegativeAngle -= this.angleSpread;
			}
			this.ComputeNormalizedItemPosition(kvp.Key.AgeTransform, angle, this.MinRadius - 0.0076726344f, 6f, 6f);
		}

		this.UnlockProgressSeparator.GetComponent<GuiValueObserverMultiplier>().Bind(zoomController);
		this.ComputeNormalizedItemPosition(this.UnlockProgressSeparator, this.CenterAngle, this.MinRadius - 0.0076726344f, 6f, 6f);

		// Negative angles are shifted into 0 to 360, so -30 becomes a tilt of 330.
		this.UnlockProgressSeparator.TiltAngle = this.CenterAngle >= 0 ? this.CenterAngle : 360 + this.CenterAngle;
	}

	public override void Unbind()
	{
		base.Unbind();

		this.UnlockProgressSeparator.GetComponent<GuiValueObserverMultiplier>().Unbind();

		this.VictorySectorGroup.Unbind();

		this.UnbindHighlights();
	}

	public override void Blend(float currentTransparency, float zoomFactor, bool animationInProgress, bool previousUnlocked)
	{
		base.Blend(currentTransparency, zoomFactor, animationInProgress, previousUnlocked);
		this.currentTransparency = currentTransparency;
		this.previousUnlocked = previousUnlocked;
	}

	public void RefreshBottomLockedArcs(AgeTransform arc, bool locked, bool animationInProgress)
	{
		// Uses the values saved by the last Blend, so Blend must run first; the arc shows only for
		// a locked stage with previousUnlocked set while nothing animates.
		arc.Visible = locked && this.previousUnlocked && !animationInProgress;
		arc.Alpha = this.currentTransparency;
	}

	public void BindHighlightToQuadrant(string quadrantName, GuiValueController transparencyController)
	{
		for (int i = 0; i < this.adjacentQuadrantsCountPropertyNames.Count; i++)
		{
			// Matches by substring on the count property names; break adds the controller at most
			// once per call even if several names match.
			if (this.adjacentQuadrantsCountPropertyNames[i].Contains(quadrantName))
			{
				this.adjacentQuadrantsTransparencyControllers.Add(transparencyController);
				break;
			}
		}
	}

	public void RefreshHighlight(float zoomFactor, bool animationInProgress)
	{
		float transparency = 0f;
		for (int i = 0; i < this.adjacentQuadrantsTransparencyControllers.Count; i++)
		{
			GuiValueController adjacentQuadrantsTransparencyController = this.adjacentQuadrantsTransparencyControllers[i];
			// One nonzero controller gives its own value, and two or more give full opacity:
			// values 0, 0.4 and 0.7 yield 0.4 after the first and 1 after the second.
			if (adjacentQuadrantsTransparencyController.CurrentValue != 0f)
			{
				if (transparency != 0f)
				{
					transparency = 1f;
				}
				else
				{
					transparency = adjacentQuadrantsTransparencyController.CurrentValue;
				}
			}
		}
		this.VictoryHighlightSector.Alpha = transparency;
		// The stage name shows only while highlighted, not at zoom factor 1 and not during
		// animation; the separator follows it.
		this.StageNameGroup.Visible = transparency > 0f && zoomFactor != 1f && !animationInProgress;
		this.StageNameGroup.Alpha = transparency;
		this.UnlockProgressContainer.Alpha = transparency;

		this.UnlockProgressSeparator.Visible = this.StageNameGroup.Visible;
		this.UnlockProgressSeparator.Alpha = transparency;
	}

	public void UnbindHighlights()
	{
		this.adjacentQuadrantsTransparencyControllers.Clear();
	}

	public void ComputeVictorySectorGroupPosition(GuiValueObserverMultiplier observer, float viewportNormalizedSize, float ratio, float angle, GuiValueController zoomController)
	{
		float viewPortSize = viewportNormalizedSize;
		float normalvizedViewPortCenterPos = 0.5f * viewPortSize;
		float normalizedGroupCrownMiddleRadius = 0.5f * viewPortSize * ratio;
		// Converts degrees to radians measured from 90 degrees, so angle 0 points straight up from
		// the viewport center.
		float viewPartAngleCoef = 0.017453292f * (90f - angle);

		observer.NormalizedWidth = VictoryTechnologyStageItem.VictoryGroupNormalizedSize;
		observer.NormalizedX = normalvizedViewPortCenterPos + normalizedGroupCrownMiddleRadius * Mathf.Cos(viewPartAngleCoef);
		// Subtracting 51, half of the 102 group size, centers the group on the point; size 1000,
		// ratio 0.8 and angle 0 give X 449 and Y 49.
		observer.NormalizedX -= 51f;

		observer.NormalizedHeight = VictoryTechnologyStageItem.VictoryGroupNormalizedSize;
		observer.NormalizedY = normalvizedViewPortCenterPos - normalizedGroupCrownMiddleRadius * Mathf.Sin(viewPartAngleCoef);
		observer.NormalizedY -= 51f;

		observer.Bind(zoomController);
	}

	protected override void BindUnlockProgress(AgeTransform item, KeyValuePair<int, bool> kvp, int index)
	{
		base.BindUnlockProgress(item, kvp, index);
		this.unlockCountIndexByUnlockProgressItem.Add(item.GetComponent<TechnologyStageUnlockProgress>(), kvp.Key);
	}

	protected override void BindArcsAndSectors()
	{
		// The group sits VictoryGroupRadiusOffset inside MinRadius along MinAngle.
		this.ComputeVictorySectorGroupPosition(this.VictorySectorGroup, this.ViewportNormalizedSize, this.MinRadius - this.VictoryGroupRadiusOffset, this.MinAngle, this.GuiValueController);
		for (int arcIndex = 0; arcIndex < this.Arcs.Length; ++arcIndex)
		{
			this.SetupArcModifiers(this.Arcs[arcIndex]);
		}

		// Each locked arc covers 8.32 degrees at the stage's inner edge: MinAngle 10 and MaxAngle
		// 50 give 10 to 18.32 on the left and 41.68 to 50 on the right.
		this.BottomLockedArcLeft.Radius = this.MinRadius;
		this.BottomLockedArcLeft.MinAngle = this.MinAngle;
		this.BottomLockedArcLeft.MaxAngle = this.MinAngle + BottomLockedArcAngle;

		this.BottomLockedArcRight.Radius = this.MinRadius;
		this.BottomLockedArcRight.MinAngle = this.MaxAngle - BottomLockedArcAngle;
		this.BottomLockedArcRight.MaxAngle = this.MaxAngle;
	}
}
