/*
 * Draws one technology stage as a ring segment of the science wheel and places its unlock icons
 * and deed marker around it. BindEmpire first lets the base class bind, then filters and lays out
 * the unlocks, then binds the deed; UnbindEmpire undoes these steps in reverse order. All
 * placement works in polar terms: MinRadius to MaxRadius give the ring's thickness and MinAngle to
 * MaxAngle its span. Refresh, Blend and the deferred lock coroutine share the inherited Locked
 * flag, and RefreshUnlocksBackground keeps the unlock backgrounds in step with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class TechnologyStageItem : BaseTechnologyStageItem
{
	public AgePrimitiveArc BottomArc;
	public AgePrimitiveSector BottomShadow;
	public AgePrimitiveArc BottomLockedArc;
	public AgeTransform TechnologyUnlocksContainer;
	public Transform TechnologyUnlockItemPrefab;
	public DeedItem2 DeedItem;
	public AgeControlButton GodCursorUnlock;
	public AgePrimitiveSector HighlightSector;

	public override void BindEmpire(Empire empire)
	{
		base.BindEmpire(empire);
		BindUnlocks();
		BindDeed();
	}

	public override void UnbindEmpire()
	{
		UnbindDeed();
		UnbindUnlocks();
		base.UnbindEmpire();
	}

	/// <summary>
	/// Each unlock's background is shown only while the stage is unlocked. Every child of the
	/// container must carry an UnlockableItem, and a missing Background is skipped.
	/// </summary>
	public void RefreshUnlocksBackground()
	{
		int count = TechnologyUnlocksContainer.Children.Count;
		for (int i = 0; i < count; i++)
		{
			UnlockableItem component = TechnologyUnlocksContainer.Children[i].GetComponent<UnlockableItem>();
			if (component.Background != null)
			{
				component.Background.AgeTransform.Visible = !Locked;
			}
		}
	}

	public override void Refresh()
	{
		base.Refresh();
		// A stage counts as locked in every state except Researched.
		bool newLockStatus = !(departmentOfScience.GetTechnologyState(GuiTechnologyStage.TechnologyStageDefinition.Name) == ScienceConstructibleElement.State.Researched);
		// Backgrounds are redrawn here on the first refresh, or when Locked already equals the
		// computed state. When the two differ, this call leaves them alone, and DefferedLockUnlock
		// redraws them after it assigns Locked.
		if (FirstRefresh || Locked == newLockStatus)
		{
			this.RefreshUnlocksBackground();
		}
		DeedItem.Refresh();
	}

	public override void Blend(float currentTransparency, float zoomFactor, bool animationInProgress, bool previousUnlocked)
	{
		StageNameGroup.Alpha = currentTransparency;
		StageNameGroup.Visible = (currentTransparency > 0f && zoomFactor != 1f && !animationInProgress);
		UnlockProgressContainer.Alpha = currentTransparency;
		base.Blend(currentTransparency, zoomFactor, animationInProgress, previousUnlocked);
		// The locked arc marks the boundary: it shows when this stage is locked and the previous
		// one is unlocked.
		BottomLockedArc.AgeTransform.Visible = (Locked && previousUnlocked && !animationInProgress);
		BottomLockedArc.AgeTransform.Alpha = currentTransparency;
		TechnologyUnlocksContainer.Alpha = currentTransparency;
		TechnologyUnlocksContainer.Visible = StageNameGroup.Visible;
		// The unlock button works only on a locked stage with the GUI in god mode, which matches
		// the checks in OnUnlockStageCb.
		GodCursorUnlock.Enable = (Locked && GodGalaxyCursor.IsGuiInGodMode());
	}

	protected override void BindArcsAndSectors()
	{
		// The shadow reaches inward from the inner edge by 20% of the ring's thickness. For
		// example, MinRadius 0.6 and MaxRadius 0.8 give a shadow from 0.56 to 0.6.
		BottomShadow.MaxRadius = MinRadius;
		BottomShadow.MinRadius = MinRadius - 0.2f * (MaxRadius - MinRadius);
		BottomShadow.MinAngle = MinAngle;
		BottomShadow.MaxAngle = MaxAngle;
		SetupSectorModifiers(BottomShadow);
		TopArc.Radius = MaxRadius;
		TopArc.MinAngle = MinAngle;
		TopArc.MaxAngle = MaxAngle;
		int arcIndex = 1;
		for (int i = 0; i < Arcs.Length; i++)
		{
			Arcs[i].MinAngle = MinAngle;
			Arcs[i].MaxAngle = MaxAngle;
			// Arcs sit at arcIndex/6 of the ring thickness, starting at 1/6. With 5 arcs they divide
			// the ring into six equal bands.
			Arcs[i].Radius = MinRadius + (float)arcIndex / 6f * (MaxRadius - MinRadius);
			SetupArcModifiers(Arcs[i]);
			arcIndex++;
		}
		BackgroundSector.MaxRadius = MaxRadius;
		BackgroundSector.MinRadius = MinRadius;
		BackgroundSector.MinAngle = MinAngle;
		BackgroundSector.MaxAngle = MaxAngle;
		SetupSectorModifiers(BackgroundSector);
		HighlightSector.MaxRadius = MaxRadius;
		HighlightSector.MinRadius = MinRadius;
		HighlightSector.MinAngle = MinAngle;
		HighlightSector.MaxAngle = MaxAngle;
		BottomLockedArc.Radius = MinRadius;
		BottomLockedArc.MinAngle = MinAngle;
		BottomLockedArc.MaxAngle = MaxAngle;
		// BottomArc is given its geometry only when it is already visible, so a hidden arc keeps
		// its previous radius and angles.
		if (BottomArc.AgeTransform.Visible)
		{
			BottomArc.Radius = MinRadius;
			BottomArc.MinAngle = MinAngle;
			BottomArc.MaxAngle = MaxAngle;
		}
	}

	protected override IEnumerator DefferedLockUnlock(bool newLockStatus)
	{
		Gui.PlaySound(2349734480u);
		// The wait lasts as long as the first modifier item of the lock animation, so the state
		// flips when that animation ends. LockGroup must have at least one modifier item.
		yield return new WaitForSeconds(LockGroup.AgeFirstModifierSet.ModifierItems[0].Duration);
		Locked = newLockStatus;
		StageNameBackground.TintColor = (Locked ? StageNameBackgroundLocked : StageNameBackgroundUnlocked);
		this.RefreshUnlocksBackground();
		yield break;
	}

	private void BindUnlocks()
	{
		// The shared list is rebuilt on every bind. An unlock is kept when it has no
		// prerequisites, or when its prerequisites pass for this empire under UnlockAvailability.
		availableTechnologyGuiUnlocks.Clear();
		for (int i = 0; i < GuiTechnologyStage.TechnologyUnlocks.Count; i++)
		{
			GuiUnlock guiUnlock = GuiTechnologyStage.TechnologyUnlocks[i];
			IPrerequisiteProvider prerequisiteProvider = guiUnlock.Unlock as IPrerequisiteProvider;
			if (prerequisiteProvider == null || PrerequisiteHelper.CheckPrerequisites(Empire.SimulationObject, prerequisiteProvider, ConstructionFlags.UnlockAvailability))
			{
				availableTechnologyGuiUnlocks.Add(guiUnlock);
			}
		}
		// Children are reserved first, then each is bound through BindTechnologyUnlock with its
		// index in the filtered list, and that index decides where the item is placed.
		TechnologyUnlocksContainer.ReserveChildren(availableTechnologyGuiUnlocks.Count, TechnologyUnlockItemPrefab, "TechnologyUnlock");
		TechnologyUnlocksContainer.RefreshChildrenIList(availableTechnologyGuiUnlocks, new AgeTransform.RefreshTableItem<GuiUnlock>(this.BindTechnologyUnlock));
	}

	private void UnbindUnlocks()
	{
		foreach (UnlockableItem unlockableItem in TechnologyUnlocksContainer.GetChildren<UnlockableItem>(true))
		{
			unlockableItem.Unbind();
			unlockableItem.AgeTransform.Visible = false;
		}
	}

	private void BindDeed()
	{
		DeedItem.Bind(GuiTechnologyStage, GuiValueController, Empire);
		// The deed sits at the middle angle, halfway between the two radii, in normalized units
		// and rounded to whole units. With ViewportNormalizedSize 100, radii 0.6 and 0.8 and
		// angles 0 to 30: radius 35, angle 15, X = round(50 + 35·cos75°) = 59, Y = round(50 −
		// 35·sin75°) = 16.
		float deedRadius = ViewportNormalizedSize * 0.5f * 0.5f * (MinRadius + MaxRadius);
		// Multiplying by 0.017453292 (π/180) turns degrees into radians for Mathf.Cos and
		// Mathf.Sin.
		float f = 0.017453292f * (90f - 0.5f * (MinAngle + MaxAngle));
		float deedX = Mathf.Round(ViewportNormalizedSize * 0.5f + deedRadius * Mathf.Cos(f));
		float deedY = Mathf.Round(ViewportNormalizedSize * 0.5f - deedRadius * Mathf.Sin(f));
		DeedItem.SetPosition(deedX, deedY);
		DeedItem.AgeTransform.Visible = true;
	}

	private void UnbindDeed()
	{
		DeedItem.AgeTransform.Visible = false;
		DeedItem.Unbind();
	}

	private void BindTechnologyUnlock(AgeTransform tableItem, GuiUnlock guiUnlock, int index)
	{
		tableItem.Anchored = false;
		UnlockableItem component = tableItem.GetComponent<UnlockableItem>();
		if (component != null)
		{
			component.UnlockSubcategory.MinAngle = 0f;
			component.UnlockSubcategory.MaxAngle = 360f;
			// Items sit halfway between the inner edge and the first arc, so Arcs must not be
			// empty.
			float ratio = 0.5f * (MinRadius + Arcs[0].Radius);
			float innerRadius = ViewportNormalizedSize * 0.5f * MinRadius;
			// This is an angular width in degrees that shrinks as the inner radius grows.
			// 1375.0988 is 24 times 180/pi, so it equals the degrees of an arc 24 units long at
			// radius innerRadius.
			float slotAngleWidth = 1375.0988f / innerRadius;
			float centerAngle = 0.5f * (MinAngle + MaxAngle);
			float slotMinAngle = centerAngle - 0.5f * slotAngleWidth;
			float slotMaxAngle = centerAngle + 0.5f * slotAngleWidth;
			float slotAngleSpan = slotMaxAngle - slotMinAngle;
			float mainAngle = 0f;
			// Items alternate around a central slot: even indexes go past slotMax and odd indexes
			// go below slotMin. Each further pair moves 0.65 of a slot outward, starting 0.27 of a
			// slot beyond the edge. With center 15 and slot width 10, indexes 0 to 3 land at 22.7,
			// 7.3, 29.2 and 0.8 degrees.
			if (index % 2 == 0)
			{
				mainAngle = slotMaxAngle + slotAngleSpan * (0.27f + 0.65f * (float)(index / 2));
			}
			else
			{
				mainAngle = slotMinAngle - slotAngleSpan * (0.27f + 0.65f * (float)(index / 2));
			}
			component.Bind(guiUnlock, Empire);
			ComputeItemPosition(tableItem, mainAngle, ratio, 6f, 6f);
		}
	}

	private void ComputeItemPosition(AgeTransform ageTransform, float mainAngle, float ratio, float itemNormalizedWidth, float itemNormalizedHeight)
	{
		// halfViewportSize is half the viewport in pixels, where one normalized unit is 4 pixels times the
		// upscale factor. Positions are then offset by half the item size so that the item is
		// centred.
		float halfViewportSize = 0.5f * ViewportNormalizedSize * 4f * AgeUtils.CurrentUpscaleFactor();
		float itemRadius = halfViewportSize * ratio;
		// Angle 0 puts X at the centre and Y at the centre minus the radius, and angle 90 puts X
		// at the centre plus the radius, so angles advance from that first point towards the
		// second.
		float f = 0.017453292f * (90f - mainAngle);
		ageTransform.X = halfViewportSize + itemRadius * Mathf.Cos(f);
		ageTransform.Y = halfViewportSize - itemRadius * Mathf.Sin(f);
		ageTransform.X -= itemNormalizedWidth * 0.5f * 4f * AgeUtils.CurrentUpscaleFactor();
		ageTransform.Y -= itemNormalizedHeight * 0.5f * 4f * AgeUtils.CurrentUpscaleFactor();
	}

	private void OnUnlockStageCb(GameObject obj)
	{
		// The unlock order is sent only for a locked stage in god mode whose technology is
		// NotAvailable. Every other state does nothing.
		if (Locked && GodGalaxyCursor.IsGuiInGodMode())
		{
			ScienceConstructibleElement.State technologyState = departmentOfScience.GetTechnologyState(GuiTechnologyStage.TechnologyStageDefinition.Name);
			if (technologyState == ScienceConstructibleElement.State.NotAvailable)
			{
				Order order = new OrderUnlockTechnology(Empire.Index, GuiTechnologyStage.TechnologyStageDefinition.Name, false);
				Empire.PlayerControllers.Client.PostOrder(order);
			}
		}
	}
}
