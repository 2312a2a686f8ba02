/*
 * Lays out one stage of a radial technology tree: a ring between MinRadius and MaxRadius centred
 * on CenterAngle, with a framed stage-number band, a lock overlay, technology items along the ring
 * and a row of unlock-progress markers. Bind stores the geometry and places one marker per maximum
 * unlock. BindEmpire must follow Bind and Awake: it reads the empire's science agency and sizes
 * the stage frame from the bound geometry. Refresh turns the researched state into a lock state,
 * refreshes the registered items and marker states, and Blend then decides what is visible for the
 * given zoom and animation state.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Cyrotor;
using UnityEngine;
using Cyrotor.Unity.Framework;

/// <summary>
/// Contains all GuiTechnology overlapping on a same stage.
/// </summary>
public abstract class BaseTechnologyStageItem : GuiBehaviour
{
	public AgeTransform StageNameGroup;

	public AgeTooltip StageTooltip;

	public AgePrimitiveSector StageNameBackground;

	public Color StageNameBackgroundLocked;

	public Color StageNameBackgroundUnlocked;

	public AgePrimitiveLabel StageNumber;

	public AgePrimitiveLineRadial StageFrameLeft;

	public AgePrimitiveLineRadial StageFrameRight;

	public AgePrimitiveArc StageFrameTop;

	public GuiHighlightBaseTarget StageNameHighlightTarget;

	public AgePrimitiveArc TopArc;

	public AgeTransform LockGroup;

	public AgePrimitiveArc[] Arcs;

	public AgePrimitiveSector BackgroundSector;

	public AgeTransform UnlockProgressContainer;

	public Transform UnlockProgressPrefab;

	public Empire Empire { get; protected set; }

	public bool FirstRefresh { get; set; }

	public GuiTechnologyStage GuiTechnologyStage { get; private set; }

	public GuiValueController GuiValueController { get; private set; }

	public float MinAngle { get; private set; }

	public float MaxAngle { get; private set; }

	public virtual float CenterAngle
	{
		get
		{
			// Midpoint of the stage's angular range; for example, angles 30 and 60 give 45.
			return 0.5f * (this.MinAngle + this.MaxAngle);
		}
	}

	public float MinRadius { get; private set; }

	public float MaxRadius { get; private set; }

	public float ViewportNormalizedSize { get; private set; }

	public bool Locked { get; protected set; }

	public List<TechnologyItem2> TechnologyItems
	{
		get
		{
			return this.technologyItems;
		}
	}

	/// <summary>
	/// Must run before BindEmpire, Refresh, RegisterTechnology and Blend, because it creates
	/// technologyItems and the marker children those methods use. Radii are fractions of half the
	/// viewport size.
	/// </summary>
	public virtual void Bind(GuiTechnologyStage guiTechnologyStage, float minRadius, float maxRadius, float minAngle, float maxAngle, float viewportNormalizedSize, GuiValueController zoomController, AgeTransform highlightFrame)
	{
		this.GuiTechnologyStage = guiTechnologyStage;
		this.GuiValueController = zoomController;
		this.MinRadius = minRadius;
		this.MaxRadius = maxRadius;
		this.MinAngle = minAngle;
		this.MaxAngle = maxAngle;
		this.ViewportNormalizedSize = viewportNormalizedSize;
		base.name = this.GuiTechnologyStage.Name;
		this.tutorialHighlightFrameOverride = highlightFrame;
		this.BindArcsAndSectors();
		// unlocksList is rebuilt from the stage's maximum counts with every entry marked true;
		// RefreshUnlockProgress later replaces the flags with real progress. Each key is the index
		// of the count group.
		this.unlocksList.Clear();
		this.GuiTechnologyStage.FillMaxUnlockTechnologyCount(this.unlocksCountCache);
		Gui.Assert(this.unlocksCountCache.Count <= 2, "{0} has too many UnlockCounts!", new object[]
		{
			this.GuiTechnologyStage.Name
		});
		// totalUnlockCount is the total marker count, used to centre the run of markers on the stage.
		int totalUnlockCount = 0;
		if (this.unlocksCountCache.Count >= 1)
		{
			for (int i = 0; i < this.unlocksCountCache.Count; i++)
			{
				totalUnlockCount += this.unlocksCountCache[i];
				for (int j = 0; j < this.unlocksCountCache[i]; j++)
				{
					this.unlocksList.Add(new KeyValuePair<int, bool>(i, true));
				}
			}
		}
		// innerRadius is the inner radius in viewport units; the spread is a fixed arc length of 10 units
		// converted to degrees. Example: size 1000, inner radius 0.2 gives radius 100 and a spread
		// of about 5.73 degrees.
		float innerRadius = this.ViewportNormalizedSize * 0.5f * this.MinRadius;
		this.angleSpread = 572.9578f / innerRadius;
		this.angle = this.CenterAngle;
		// Shifts the start back by half the total spread so totalUnlockCount markers sit symmetric around the
		// centre angle; BindUnlockProgress advances angle for each.
		this.angle -= 0.5f * this.angleSpread * (float)(totalUnlockCount - 1);
		// Reserves one child per marker, then places them in list order; BindUnlockProgress
		// depends on that order to step the angle.
		this.UnlockProgressContainer.StrictVisibility = true;
		this.UnlockProgressContainer.ReserveChildren(this.unlocksList.Count, this.UnlockProgressPrefab, "UnlockProgress");
		this.UnlockProgressContainer.RefreshChildrenIList(this.unlocksList, new AgeTransform.RefreshTableItem<KeyValuePair<int, bool>>(this.BindUnlockProgress));
		this.technologyItems = new List<TechnologyItem2>();
		// Locked starts true with FirstRefresh set, so the first Refresh takes the real state
		// without animating.
		this.Locked = true;
		this.FirstRefresh = true;
		this.StageTooltip.Content = this.GuiTechnologyStage.Name;
		this.StageTooltip.Class = this.GuiTechnologyStage.TooltipClass;
		this.StageTooltip.Target = this.GuiTechnologyStage;
	}

	/// <summary>
	/// technologyItems becomes null here, so Refresh and RegisterTechnology need a new Bind before
	/// they run again.
	/// </summary>
	public virtual void Unbind()
	{
		foreach (TechnologyStageUnlockProgress technologyStageUnlockProgress in this.UnlockProgressContainer.GetChildren<TechnologyStageUnlockProgress>(true))
		{
			technologyStageUnlockProgress.Unbind();
		}
		this.GuiValueController = null;
		this.tutorialHighlightFrameOverride = null;
		this.technologyItems = null;
	}

	public virtual void BindEmpire(Empire empire)
	{
		this.Empire = empire;
		this.departmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();
		this.BindStageFrame();
	}

	public virtual void UnbindEmpire()
	{
		this.UnbindStageFrame();
		this.departmentOfScience = null;
		this.Empire = null;
	}

	public virtual void Refresh()
	{
		// isStageLocked is true while the stage technology is not yet researched.
		bool isStageLocked = this.departmentOfScience.GetTechnologyState(this.GuiTechnologyStage.TechnologyStageDefinition.Name) != ScienceConstructibleElement.State.Researched;
		if (this.FirstRefresh)
		{
			// On the first refresh the state is taken as it is. The equality branch below then
			// just resets the lock modifiers to match it.
			this.Locked = isStageLocked;
			this.FirstRefresh = false;
			this.StageNameBackground.TintColor = ((!this.Locked) ? this.StageNameBackgroundUnlocked : this.StageNameBackgroundLocked);
		}
		if (this.Locked == isStageLocked)
		{
			if (this.Locked)
			{
				this.LockGroup.ResetAllModifiers(false, true, true);
			}
			else
			{
				this.LockGroup.ResetAllModifiers(true, true, true);
			}
			this.StageNameBackground.TintColor = ((!this.Locked) ? this.StageNameBackgroundUnlocked : this.StageNameBackgroundLocked);
		}
		else
		{
			// A state change plays the lock animation toward the new state. Locked only changes
			// after DefferedLockUnlock's wait, so until then the old lock state still drives Blend
			// and the marker refresh.
			this.LockGroup.StartAllModifiers(isStageLocked, true);
			base.StartCoroutine(this.DefferedLockUnlock(isStageLocked));
		}
		this.StageTooltip.Context = Gui.PlayerEmpire;
		for (int i = 0; i < this.technologyItems.Count; i++)
		{
			this.technologyItems[i].Refresh();
		}
		this.RefreshUnlockProgress();
	}

	public virtual void Blend(float currentTransparency, float zoomFactor, bool animationInProgress, bool previousUnlocked)
	{
		// While lock modifiers run they control the lock group; otherwise its visibility follows
		// Locked.
		if (!this.LockGroup.ModifiersRunning)
		{
			this.LockGroup.Visible = this.Locked;
		}
		// Markers stay hidden during an animation. At zoom factor 1 they also need the previous
		// stage to be unlocked, and at other zooms only missing unlocks matter.
		// hasNotEnoughUnlocks comes from the last RefreshUnlockProgress.
		if (animationInProgress)
		{
			this.UnlockProgressContainer.Visible = false;
		}
		else if (zoomFactor == 1f)
		{
			this.UnlockProgressContainer.Visible = (this.hasNotEnoughUnlocks && previousUnlocked);
		}
		else
		{
			this.UnlockProgressContainer.Visible = this.hasNotEnoughUnlocks;
		}
		if (this.UnlockProgressContainer.Visible)
		{
			// At zoom factor 1 the marker icons are made fully transparent, and at other zooms
			// fully opaque.
			if (zoomFactor == 1f)
			{
				this.UnlockProgressContainer.RefreshChildrenIList(this.unlocksList, new AgeTransform.RefreshTableItem<KeyValuePair<int, bool>>(this.HideUnlockProgress));
			}
			else
			{
				this.UnlockProgressContainer.RefreshChildrenIList(this.unlocksList, new AgeTransform.RefreshTableItem<KeyValuePair<int, bool>>(this.ShowUnlockProgress));
			}
		}
	}

	/// <summary>
	/// Turns the item's horizontal slot into an angle: each slot is 32 units of arc length on the
	/// mid radius of the ring, converted to degrees. Example: size 1000 with radii 0.2 and 0.4
	/// gives a radius of 150, so PositionX 1 adds about 12.22 degrees. Unlike
	/// ComputeNormalizedTechnologyPosition, it ignores PositionY.
	/// </summary>
	public float GetTechnologyAngle(TechnologyItem2 technologyItem)
	{
		float middleRadius = this.ViewportNormalizedSize * 0.25f * (this.MinRadius + this.MaxRadius);
		float angleRadians = 32f * technologyItem.GuiTechnology.PositionX / middleRadius;
		float angleDegrees = angleRadians * 57.29578f;
		return this.CenterAngle + angleDegrees;
	}

	/// <summary>
	/// Needs Bind first, because technologyItems is null before it and after Unbind.
	/// </summary>
	public void RegisterTechnology(TechnologyItem2 technologyItem)
	{
		this.technologyItems.Add(technologyItem);
		float x;
		float y;
		this.ComputeNormalizedTechnologyPosition(technologyItem.GuiTechnology, out x, out y);
		technologyItem.SetPosition(x, y);
	}

	public void UnregisterTechnologies()
	{
		this.technologyItems.Clear();
	}

	/// <summary>
	/// Radius is the ring's mid radius plus PositionY hundredths of a radius unit. The angle moves
	/// 32 arc units per PositionX step, converted to screen radians through 90 minus CenterAngle.
	/// Example: size 1000, radii 0.2 and 0.4, PositionY 0, PositionX 1, CenterAngle 0 give a radius
	/// of 150 and an angle of about 77.8 degrees, so x is 532 and y is 353 after rounding.
	/// </summary>
	public virtual void ComputeNormalizedTechnologyPosition(GuiTechnology2 guiTechnology, out float x, out float y)
	{
		float ringDepth = this.MaxRadius - this.MinRadius;
		float positionRadius = this.ViewportNormalizedSize * 0.5f * (this.MinRadius + 0.5f * ringDepth + (float)guiTechnology.PositionY * 0.01f);
		float angleOffset = 32f * (float)guiTechnology.PositionX / positionRadius;
		float angleRadians = 0.017453292f * (90f - this.CenterAngle) - angleOffset;
		x = Mathf.Round(this.ViewportNormalizedSize * 0.5f + positionRadius * Mathf.Cos(angleRadians));
		y = Mathf.Round(this.ViewportNormalizedSize * 0.5f - positionRadius * Mathf.Sin(angleRadians));
	}

	/// <summary>
	/// Caches the stage number's observer, which BindStageFrame and UnbindStageFrame use.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.observerStageNumber = this.StageNumber.GetComponent<GuiValueObserverMultiplier>();
	}

	protected abstract void BindArcsAndSectors();

	/// <summary>
	/// The frame is 24 units wide plus 32 per pair of available unlocks, rounded up; for example, 3
	/// unlocks give 2 pairs and a width of 88. At an inner radius of 100 that spans about 50.4
	/// degrees centred on CenterAngle. The name band covers the inner sixth of the ring's depth, so
	/// radii 0.2 and 0.4 give 0.2 to about 0.2333.
	/// </summary>
	protected virtual void BindStageFrame()
	{
		float frameWidth = 24f;
		int count = this.availableTechnologyGuiUnlocks.Count;
		if (count > 0)
		{
			float unlockPairCount = (float)((count % 2 == 0) ? (count / 2) : (count / 2 + 1));
			frameWidth += unlockPairCount * 32f;
		}
		float innerRadius = this.ViewportNormalizedSize * 0.5f * this.MinRadius;
		float frameAngleSpread = 57.29578f * frameWidth / innerRadius;
		float frameMinAngle = this.CenterAngle - 0.5f * frameAngleSpread;
		float frameMaxAngle = this.CenterAngle + 0.5f * frameAngleSpread;
		float minRadius = this.MinRadius;
		float nameBandMaxRadius = this.MinRadius + 0.16666667f * (this.MaxRadius - this.MinRadius);
		this.StageNameBackground.MinRadius = minRadius;
		this.StageNameBackground.MaxRadius = nameBandMaxRadius;
		this.StageNameBackground.MinAngle = frameMinAngle;
		this.StageNameBackground.MaxAngle = frameMaxAngle;
		this.StageFrameTop.Radius = nameBandMaxRadius;
		this.StageFrameTop.MinAngle = frameMinAngle;
		this.StageFrameTop.MaxAngle = frameMaxAngle;
		this.StageFrameLeft.MinRadius = minRadius;
		this.StageFrameLeft.MaxRadius = nameBandMaxRadius;
		this.StageFrameLeft.Angle = frameMinAngle;
		this.StageFrameRight.MinRadius = minRadius;
		this.StageFrameRight.MaxRadius = nameBandMaxRadius;
		this.StageFrameRight.Angle = frameMaxAngle;
		this.StageNumber.Text = this.GuiTechnologyStage.StageNumber.ToString();
		// The stage number is centred at the middle of the name band, on the centre angle.
		float ratio = 0.5f * (this.StageFrameLeft.MinRadius + this.StageFrameLeft.MaxRadius);
		this.observerStageNumber.Bind(this.GuiValueController);
		this.ComputeLabelPosition(this.StageNumber, this.CenterAngle, ratio);
		if (this.StageNameHighlightTarget != null)
		{
			this.StageNameHighlightTarget.FrameOverride = this.tutorialHighlightFrameOverride;
			this.StageNameHighlightTarget.Register();
		}
	}

	protected void UnbindStageFrame()
	{
		if (this.StageNameHighlightTarget != null)
		{
			this.StageNameHighlightTarget.FrameOverride = null;
			this.StageNameHighlightTarget.Unregister();
		}
		this.observerStageNumber.Unbind();
	}

	/// <summary>
	/// Places the marker at the current angle, just inside MinRadius, as a 6 by 6 item. It then
	/// advances the angle by one spread for the next marker, which makes the result depend on call
	/// order and on Bind resetting the angle first.
	/// </summary>
	protected virtual void BindUnlockProgress(AgeTransform item, KeyValuePair<int, bool> kvp, int index)
	{
		TechnologyStageUnlockProgress component = item.GetComponent<TechnologyStageUnlockProgress>();
		this.ComputeNormalizedItemPosition(item, this.angle, this.MinRadius - 0.0076726344f, 6f, 6f);
		component.Bind(this.GuiValueController, this.tutorialHighlightFrameOverride);
		this.angle += this.angleSpread;
	}

	protected void ShowUnlockProgress(AgeTransform item, KeyValuePair<int, bool> kvp, int index)
	{
		TechnologyStageUnlockProgress component = item.GetComponent<TechnologyStageUnlockProgress>();
		component.LockedIcon.AgeTransform.Alpha = 1f;
		component.UnlockedIcon.AgeTransform.Alpha = 1f;
	}

	protected void HideUnlockProgress(AgeTransform item, KeyValuePair<int, bool> kvp, int index)
	{
		TechnologyStageUnlockProgress component = item.GetComponent<TechnologyStageUnlockProgress>();
		component.LockedIcon.AgeTransform.Alpha = 0f;
		component.UnlockedIcon.AgeTransform.Alpha = 0f;
	}

	protected void RefreshUnlockProgress()
	{
		this.GuiTechnologyStage.FillUnlockTechnologyCount(this.unlocksCountCache);
		Gui.Assert(this.unlocksCountCache.Count <= 2, "{0} has too many UnlockCounts!", new object[]
		{
			this.GuiTechnologyStage.Name
		});
		this.GuiTechnologyStage.FillCurrentTechnologyCount(this.Empire, this.currentCountCache);
		Gui.Assert(this.currentCountCache.Count <= 2, "{0} has too many UnlockCounts!", new object[]
		{
			this.GuiTechnologyStage.Name
		});
		Gui.Assert(this.currentCountCache.Count == this.unlocksCountCache.Count, "{0} has not as many max Unlocks as current Unlocks...", new object[]
		{
			this.GuiTechnologyStage.Name
		});
		// Markers are rebuilt only when the stage's unlock check fails; otherwise every marker
		// child is hidden.
		this.hasNotEnoughUnlocks = !this.GuiTechnologyStage.CheckUnlocks(this.Empire);
		if (this.hasNotEnoughUnlocks)
		{
			this.unlocksList.Clear();
			if (this.unlocksCountCache.Count >= 1)
			{
				for (int i = 0; i < this.unlocksCountCache.Count; i++)
				{
					for (int j = 0; j < this.unlocksCountCache[i]; j++)
					{
						// A marker is flagged as reached when its index within its group is below
						// that group's current count. Example: maximum 3 and current 1 give true,
						// false, false.
						this.unlocksList.Add(new KeyValuePair<int, bool>(i, j < this.currentCountCache[i]));
					}
				}
			}
			this.UnlockProgressContainer.RefreshChildrenIList(this.unlocksList, new AgeTransform.RefreshTableItem<KeyValuePair<int, bool>>(this.RefreshUnlockProgressItem));
		}
		else
		{
			foreach (AgeTransform ageTransform in this.UnlockProgressContainer.Children)
			{
				ageTransform.Visible = false;
			}
		}
	}

	/// <summary>
	/// Every marker gets the counts of group 0, so the caches must hold at least one entry when
	/// this runs. The angled flag is set when the stage is unlocked but still lacks unlocks.
	/// </summary>
	protected void RefreshUnlockProgressItem(AgeTransform item, KeyValuePair<int, bool> kvp, int index)
	{
		TechnologyStageUnlockProgress component = item.GetComponent<TechnologyStageUnlockProgress>();
		bool angled = !this.Locked && this.hasNotEnoughUnlocks;
		component.Refresh(kvp.Value, this.currentCountCache[0], this.unlocksCountCache[0], angled);
	}

	/// <summary>
	/// Angle 0 points up and angles grow clockwise, because the screen angle is 90 minus mainAngle
	/// and y is subtracted from the centre. The half width and half height are subtracted so the
	/// item is centred on that point.
	/// </summary>
	protected void ComputeNormalizedItemPosition(AgeTransform ageTransform, float mainAngle, float ratio, float itemWidth, float itemHeight)
	{
		float center = 0.5f * this.ViewportNormalizedSize;
		float itemRadius = 0.5f * this.ViewportNormalizedSize * ratio;
		float angleRadians = 0.017453292f * (90f - mainAngle);
		GuiValueObserverMultiplier component = ageTransform.GetComponent<GuiValueObserverMultiplier>();
		component.MultiplyX = true;
		component.NormalizedX = center + itemRadius * Mathf.Cos(angleRadians);
		component.MultiplyY = true;
		component.NormalizedY = center - itemRadius * Mathf.Sin(angleRadians);
		component.NormalizedX -= itemWidth * 0.5f;
		component.NormalizedY -= itemHeight * 0.5f;
	}

	protected void ComputeLabelPosition(AgePrimitiveLabel label, float mainAngle, float ratio)
	{
		float center = 0.5f * this.ViewportNormalizedSize;
		float labelRadius = 0.5f * this.ViewportNormalizedSize * ratio;
		// The measured text width and font ascender are divided by 4 to get normalized size, and
		// that size both centres the label on the point and becomes its width and height.
		float textWidth = label.Font.ComputeTextWidth(label.Text, label.UsedSize, label.ForceCaps, false) / 4f;
		float textHeight = label.Font.Ascender(label.UsedSize) / 4f;
		float angleRadians = 0.017453292f * (90f - mainAngle);
		GuiValueObserverMultiplier component = label.AgeTransform.GetComponent<GuiValueObserverMultiplier>();
		component.MultiplyX = true;
		component.NormalizedX = center + labelRadius * Mathf.Cos(angleRadians);
		component.MultiplyY = true;
		component.NormalizedY = center - labelRadius * Mathf.Sin(angleRadians);
		component.NormalizedX -= textWidth * 0.5f;
		component.NormalizedY -= textHeight * 0.5f;
		component.MultiplyWidth = true;
		component.NormalizedWidth = textWidth;
		component.MultiplyHeight = true;
		component.NormalizedHeight = textHeight;
	}

	/// <summary>
	/// Sets value 0 of both modifier items to the sector's middle angle and value 1 to MinAngle and
	/// MaxAngle. A sector from 10 to 30 gives 20 and 10, then 20 and 30. At least two modifier
	/// items must exist.
	/// </summary>
	protected void SetupSectorModifiers(AgePrimitiveSector sector)
	{
		AgeModifierSet ageFirstModifierSet = sector.AgeTransform.AgeFirstModifierSet;
		ageFirstModifierSet.ModifierItems[0].SetValue(0, 0.5f * (sector.MinAngle + sector.MaxAngle));
		ageFirstModifierSet.ModifierItems[0].SetValue(1, sector.MinAngle);
		ageFirstModifierSet.ModifierItems[1].SetValue(0, 0.5f * (sector.MinAngle + sector.MaxAngle));
		ageFirstModifierSet.ModifierItems[1].SetValue(1, sector.MaxAngle);
	}

	protected void SetupArcModifiers(AgePrimitiveArc arc)
	{
		AgeModifierSet ageFirstModifierSet = arc.AgeTransform.AgeFirstModifierSet;
		ageFirstModifierSet.ModifierItems[0].SetValue(0, 0.5f * (arc.MinAngle + arc.MaxAngle));
		ageFirstModifierSet.ModifierItems[0].SetValue(1, arc.MinAngle);
		ageFirstModifierSet.ModifierItems[1].SetValue(0, 0.5f * (arc.MinAngle + arc.MaxAngle));
		ageFirstModifierSet.ModifierItems[1].SetValue(1, arc.MaxAngle);
	}

	/// <summary>
	/// Waits as long as the lock group's first modifier item, then commits the new lock state and
	/// matching tint, so the colour changes when that animation ends.
	/// </summary>
	protected virtual IEnumerator DefferedLockUnlock(bool newLockStatus)
	{
		Gui.PlaySound(2349734480u);
		yield return new WaitForSeconds(this.LockGroup.AgeFirstModifierSet.ModifierItems[0].Duration);
		this.Locked = newLockStatus;
		this.StageNameBackground.TintColor = ((!this.Locked) ? this.StageNameBackgroundUnlocked : this.StageNameBackgroundLocked);
		yield break;
	}

	/// <summary>
	/// Bind uses the literal 572.9578, which is this value times 57.29578, instead of reading this
	/// constant.
	/// </summary>
	public const float ArcSpreadUnlockNormalized = 10f;

	public const float ArcSpreadNormalized = 32f;

	public const float StageFrameNormalizedBaseWidth = 24f;

	public const float StageFrameNormalizedAdditionalWidth = 32f;

	public const float StageFrameLabelNormalizedWidth = 24f;

	public const float StageFrameLabelNormalizedHeight = 10f;

	protected DepartmentOfScience departmentOfScience;

	protected List<TechnologyItem2> technologyItems;

	protected GuiValueObserverMultiplier observerStageNumber;

	/// <summary>
	/// One entry per unlock marker: the key is the count-group index and the value whether the
	/// marker is reached.
	/// </summary>
	protected List<KeyValuePair<int, bool>> unlocksList = new List<KeyValuePair<int, bool>>();

	/// <summary>
	/// Its count at BindStageFrame time widens the stage frame.
	/// </summary>
	protected List<GuiUnlock> availableTechnologyGuiUnlocks = new List<GuiUnlock>();

	/// <summary>
	/// Running marker angle in degrees, reset by Bind and advanced by BindUnlockProgress.
	/// </summary>
	protected float angle;

	/// <summary>
	/// Degrees between neighbouring markers; Bind replaces this initial 8 before any marker is
	/// placed.
	/// </summary>
	protected float angleSpread = 8f;

	/// <summary>
	/// Written by RefreshUnlockProgress and read by Blend and RefreshUnlockProgressItem.
	/// </summary>
	protected bool hasNotEnoughUnlocks;

	protected AgeTransform tutorialHighlightFrameOverride;

	/// <summary>
	/// Both caches are filled in place by the stage's Fill calls, are expected to hold at most two
	/// groups and have matching lengths.
	/// </summary>
	protected List<int> currentCountCache = new List<int>();

	protected List<int> unlocksCountCache = new List<int>();
}
