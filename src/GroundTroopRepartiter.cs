/*
 * Edits one troop type's share of a total weight. Reset sets the committed weight and draws it as
 * an arc. ApplyDelta moves the current weight and shows its difference from the committed arc as a
 * positive or negative arc. The plus and minus buttons only request a change through
 * RatioChangeRequested, leaving the owner to call ApplyDelta. The lock toggle blocks changes and
 * reports through LockStateChanged. Reset must come first, since totalWeight holds -1 until then.
 */
using System;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundTroopRepartiter : GroundTroopParametrer
{
	public event Action<GroundTroopRepartiter, bool> RatioChangeRequested;

	public event Action<GroundTroopRepartiter, bool> LockStateChanged;

	public float CurrentWeight
	{
		get
		{
			return this.currentWeight;
		}
	}

	public bool AcceptDelta
	{
		get
		{
			// A line accepts deltas only while its filter group is enabled and it is not locked.
			return this.FilterGroup.Enable && !this.IsLocked;
		}
	}

	public bool IsLocked
	{
		get
		{
			return this.LockToggle.State;
		}
	}

	public bool ForceButtonsDisable
	{
		set
		{
			this.forcePlusButtonDisable = value;
			this.forceMinusButtonDisable = value;
			this.forceLockButtonDisable = value;
			this.UpdateButtonsState();
		}
	}

	public bool ForceLockButtonDisable
	{
		get
		{
			return this.forceLockButtonDisable;
		}
		set
		{
			this.forceLockButtonDisable = value;
			this.UpdateButtonsState();
		}
	}

	public bool ForceMinusButtonDisable
	{
		get
		{
			return this.forceMinusButtonDisable;
		}
		set
		{
			this.forceMinusButtonDisable = value;
			this.UpdateButtonsState();
		}
	}

	public bool ForcePlusButtonDisable
	{
		get
		{
			return this.forcePlusButtonDisable;
		}
		set
		{
			this.forcePlusButtonDisable = value;
			this.UpdateButtonsState();
		}
	}

	public void Reset(float weight, float totalWeight)
	{
		// Requires a positive total and a weight no greater than it. Example: a weight of 1 out of
		// 4 gives a ratio of 0.25 and a 90 degree committed arc, and the positive arc starts and
		// the negative arc ends at 90.
		Gui.Assert(weight <= totalWeight && totalWeight > 0f, "Invalid repartition");
		this.currentWeight = weight;
		this.totalWeight = totalWeight;
		float ratio = weight / totalWeight;
		float maxAngle = 360f * ratio;
		this.RatioGauge.MinAngle = 0f;
		this.RatioGauge.MaxAngle = maxAngle;
		this.PositiveRatioGauge.MinAngle = maxAngle;
		this.NegativeRatioGauge.MaxAngle = maxAngle;
		this.LockToggle.State = false;
		// A zero delta hides both difference arcs and updates the label and the buttons.
		this.ApplyDelta(0f);
		this.UpdateButtonsState();
	}

	public void UpdateButtonsState()
	{
		if (base.AgeTransform.Enable)
		{
			// Plus needs room below the total, minus needs a weight above zero, and a lock
			// disables both. The lock toggle stays usable while locked even when forced off, so it
			// can always be released.
			this.PlusButton.Enable = (!this.ForcePlusButtonDisable && !this.IsLocked && this.currentWeight < this.totalWeight);
			this.MinusButton.Enable = (!this.ForceMinusButtonDisable && !this.IsLocked && 0f < this.currentWeight);
			this.LockToggle.Enable = (!this.ForceLockButtonDisable || this.IsLocked);
		}
		else
		{
			this.PlusButton.Enable = true;
			this.MinusButton.Enable = true;
			this.LockToggle.Enable = true;
		}
	}

	public bool CanApplyDelta(float delta)
	{
		float newWeight = this.currentWeight + delta;
		// Example: a weight of 3 out of 4 with a delta of 2 gives 5, which is above 4, so it is
		// refused.
		return this.AcceptDelta && 0f <= newWeight && newWeight <= this.totalWeight;
	}

	public void ApplyDelta(float delta)
	{
		this.currentWeight += delta;
		this.PositiveRatioGauge.AgeTransform.Visible = false;
		this.NegativeRatioGauge.AgeTransform.Visible = false;
		float ratio = this.currentWeight / this.totalWeight;
		float angle = 360f * ratio;
		// Example: with a committed 90 degrees, a current weight of 2 out of 4 gives 180, so the
		// positive arc spans 90 to 180. A weight of 0.5 gives 45, so the negative arc spans 45 to
		// 90.
		if (this.RatioGauge.MaxAngle < angle)
		{
			this.PositiveRatioGauge.MaxAngle = angle;
			this.PositiveRatioGauge.AgeTransform.Visible = true;
		}
		else if (angle < this.RatioGauge.MaxAngle)
		{
			this.NegativeRatioGauge.MinAngle = angle;
			this.NegativeRatioGauge.AgeTransform.Visible = true;
		}
		this.RatioLabel.Text = ratio.ToString(0, true, false);
		this.UpdateButtonsState();
	}

	public void ManoeuvreRange(out float minus, out float plus)
	{
		// Example: a weight of 1 out of 4 gives minus -1 and plus 3.
		minus = -this.CurrentWeight;
		plus = this.totalWeight - this.CurrentWeight;
	}

	private void OnPlusButtonCb(GameObject obj = null)
	{
		// True asks for an increase and the minus callback's false asks for a decrease; the weight
		// itself is not changed here.
		if (this.RatioChangeRequested != null)
		{
			this.RatioChangeRequested(this, true);
			Gui.PlaySound(1637111087u);
		}
	}

	private void OnMinusButtonCb(GameObject obj = null)
	{
		if (this.RatioChangeRequested != null)
		{
			this.RatioChangeRequested(this, false);
			Gui.PlaySound(2767224221u);
		}
	}

	private void OnLockToggled(GameObject obj = null)
	{
		// The buttons are updated before listeners hear of the new lock state.
		this.UpdateButtonsState();
		if (this.LockStateChanged != null)
		{
			this.LockStateChanged(this, this.IsLocked);
		}
		if (this.LockToggle.State)
		{
			Gui.PlaySound(198889806u);
		}
		if (!this.LockToggle.State)
		{
			Gui.PlaySound(3593301855u);
		}
	}

	private void OnHintCb(GameObject obj = null)
	{
		Gui.GuiService.HideWindow<GroundTroopManagementModalWindow>(false);
		if (Gui.IsHintActive(this.HintButton.AgeTransform))
		{
			Gui.ActivateHint(this.HintButton.AgeTransform);
		}
	}

	public AgeTransform FilterGroup;

	public AgePrimitiveArc RatioGauge;

	public AgePrimitiveArc PositiveRatioGauge;

	public AgePrimitiveArc NegativeRatioGauge;

	public AgePrimitiveLabel RatioLabel;

	public AgePrimitiveLabel CostLabel;

	public AgeControlButton PlusButton;

	public AgeControlButton MinusButton;

	public AgeControlToggle LockToggle;

	public AgeControlButton HintButton;

	private float totalWeight = -1f;

	private float currentWeight;

	private bool forceLockButtonDisable;

	private bool forceMinusButtonDisable;

	private bool forcePlusButtonDisable;
}
