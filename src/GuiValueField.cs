/*
 * Shows a number on its label, animating from a previous value to a target value, with an optional
 * delta, over Duration seconds. SetValueAndDelta checks whether the formatted text actually
 * changes; if so and no animation is running, it starts UpdateCoroutine. UpdateCoroutine calls
 * UpdateValue every frame with the elapsed time, then settles the previous values onto the targets
 * and raises OnAnimationCompleted. UpdateValue turns the elapsed time into a 0 to 1 factor,
 * interpolates, formats the value and tints gains and losses. Static mode skips the animation.
 */
using System;
using System.Collections;
using Cyrotor.Extensions;
using UnityEngine;

[RequireComponent(typeof(AgePrimitiveLabel))]
[ExecuteInEditMode]
[RequireComponent(typeof(AgeTransform))]
public class GuiValueField : GuiBehaviour
{
	public const float StandardAnimationDuration = 1f;

	[SerializeField]
	private ValueModeEnum valueMode;

	[SerializeField]
	private Color valueColor = Color.white;

	[SerializeField]
	private bool valueForceFloor;

	[SerializeField]
	private int valueDecimals;

	[SerializeField]
	private bool valuePercent;

	[SerializeField]
	private bool valueSigned;

	[SerializeField]
	private bool displayDelta;

	[SerializeField]
	private Color deltaColor = Color.clear;

	[SerializeField]
	private bool deltaForceFloor;

	[SerializeField]
	private int deltaDecimals;

	[SerializeField]
	private bool deltaPercent;

	[SerializeField]
	private AgePrimitiveLabel deltaLabel;

	[SerializeField]
	private float duration = 1f;

	[SerializeField]
	private AgeInterpolationMode animationMode;

	[SerializeField]
	private UnityEngine.AnimationCurve animationCurve = UnityEngine.AnimationCurve.Linear(0f, 0f, 1f, 1f);

	[SerializeField]
	private bool tintGainAndLoss = true;

	[SerializeField]
	private bool handleHighAmount = true;

	/// <summary>
	/// Tints used part-way through an animation: green for a rising value, red for a falling one.
	/// </summary>
	private Color positiveColor = new Color(0.4f, 0.8f, 0.4f, 1f);

	private Color negativeColor = new Color(0.8f, 0.4f, 0.4f, 1f);

	/// <summary>
	/// The display moves from the previous fields to the target fields. Once an animation settles,
	/// each previous equals its target.
	/// </summary>
	private float targetValue;

	private float previousValue;

	private float targetDelta;

	private float previousDelta;

	private float currentTime;

	/// <summary>
	/// Non-null only while an animation runs. AnimationInProgress reads it.
	/// </summary>
	private IEnumerator animationCoroutine;

	private AgePrimitiveLabel label;

	private bool staticMode;

	public event Action OnAnimationCompleted;

	public ValueModeEnum ValueMode
	{
		get
		{
			return this.valueMode;
		}
		set
		{
			this.valueMode = value;
		}
	}

	public float TargetValue
	{
		get
		{
			return this.targetValue;
		}
		set
		{
			this.SetValueAndDelta(value, this.targetDelta);
		}
	}

	public float PreviousValue
	{
		get
		{
			return this.previousValue;
		}
	}

	public float TargetDelta
	{
		get
		{
			return this.targetDelta;
		}
		set
		{
			this.SetValueAndDelta(this.targetValue, value);
		}
	}

	public float PreviousDelta
	{
		get
		{
			return this.previousDelta;
		}
	}

	public bool AnimationInProgress
	{
		get
		{
			return this.animationCoroutine != null;
		}
	}

	public bool ValueForceFloor
	{
		get
		{
			return this.valueForceFloor;
		}
		set
		{
			this.valueForceFloor = value;
		}
	}

	public int ValueDecimals
	{
		get
		{
			return this.valueDecimals;
		}
		set
		{
			this.valueDecimals = value;
		}
	}

	public bool ValuePercent
	{
		get
		{
			return this.valuePercent;
		}
		set
		{
			this.valuePercent = value;
		}
	}

	public bool ValueSigned
	{
		get
		{
			return this.valueSigned;
		}
		set
		{
			this.valueSigned = value;
		}
	}

	public Color ValueColor
	{
		get
		{
			return this.valueColor;
		}
		set
		{
			this.valueColor = value;
		}
	}

	public bool DisplayDelta
	{
		get
		{
			return this.displayDelta;
		}
		set
		{
			this.displayDelta = value;
		}
	}

	public int DeltaDecimals
	{
		get
		{
			return this.deltaDecimals;
		}
		set
		{
			this.deltaDecimals = value;
		}
	}

	public bool DeltaForceFloor
	{
		get
		{
			return this.deltaForceFloor;
		}
		set
		{
			this.deltaForceFloor = value;
		}
	}

	public bool DeltaPercent
	{
		get
		{
			return this.deltaPercent;
		}
		set
		{
			this.deltaPercent = value;
		}
	}

	public Color DeltaColor
	{
		get
		{
			return this.deltaColor;
		}
		set
		{
			this.deltaColor = value;
		}
	}

	public AgePrimitiveLabel DeltaLabel
	{
		get
		{
			return this.deltaLabel;
		}
		set
		{
			this.deltaLabel = value;
		}
	}

	public bool HandleHighAmount
	{
		get
		{
			return this.handleHighAmount;
		}
		set
		{
			this.handleHighAmount = value;
		}
	}

	public float Duration
	{
		get
		{
			return this.duration;
		}
		set
		{
			this.duration = value;
		}
	}

	public AgeInterpolationMode AnimationMode
	{
		get
		{
			return this.animationMode;
		}
		set
		{
			this.animationMode = value;
		}
	}

	public UnityEngine.AnimationCurve AnimationCurve
	{
		get
		{
			return this.animationCurve;
		}
		set
		{
			this.animationCurve = value;
		}
	}

	public bool TintGainAndLoss
	{
		get
		{
			return this.tintGainAndLoss;
		}
		set
		{
			this.tintGainAndLoss = value;
		}
	}

	public float CurrentTime
	{
		get
		{
			return this.currentTime;
		}
	}

	public AgePrimitiveLabel Label
	{
		get
		{
			return this.label ?? (this.label = base.GetComponent<AgePrimitiveLabel>());
		}
	}

	/// <summary>
	/// Zeroes everything, stops any animation and redraws, so the label shows 0.
	/// </summary>
	public void Reset()
	{
		this.targetValue = 0f;
		this.previousValue = 0f;
		this.targetDelta = 0f;
		this.previousDelta = 0f;
		if (this.AnimationInProgress)
		{
			base.StopCoroutine(this.animationCoroutine);
			this.animationCoroutine = null;
		}
		this.currentTime = 0f;
		this.UpdateValue();
	}

	public void SetStaticMode(bool mode)
	{
		this.staticMode = mode;
	}

	public void SetValueAndDelta(float value, float delta)
	{
		// Static mode sets previous equal to target, so the interpolation has nothing to move and
		// the value is drawn at once.
		if (this.staticMode)
		{
			this.previousValue = value;
			this.previousDelta = delta;
			this.targetValue = value;
			this.targetDelta = delta;
			this.currentTime = 0f;
			this.UpdateValue();
		}
		else
		{
			bool changed = false;
			if (this.targetValue != value)
			{
				this.previousValue = this.targetValue;
				this.targetValue = value;
				string oldValue;
				string newValue;
				if (this.ValueMode == ValueModeEnum.Percent)
				{
					oldValue = this.previousValue.ToString(this.ValueDecimals, this.ValuePercent, this.valueSigned);
					newValue = this.targetValue.ToString(this.ValueDecimals, this.ValuePercent, this.valueSigned);
				}
				else
				{
					oldValue = Gui.FormatAmount(this.previousValue, this.HandleHighAmount, (!this.ValueForceFloor) ? Gui.Rounding.MidAwayFromZero : Gui.Rounding.None, this.ValueSigned, this.ValueDecimals);
					newValue = Gui.FormatAmount(this.targetValue, this.HandleHighAmount, (!this.ValueForceFloor) ? Gui.Rounding.MidAwayFromZero : Gui.Rounding.None, this.ValueSigned, this.ValueDecimals);
				}
				// Changes are detected on the formatted text. A new value that prints the same as
				// the old one starts no animation.
				changed = (oldValue != newValue);
			}
			if (this.targetDelta != delta)
			{
				this.previousDelta = this.targetDelta;
				this.targetDelta = delta;
				string oldDelta;
				string newDelta;
				if (this.ValueMode == ValueModeEnum.Percent)
				{
					oldDelta = this.previousDelta.ToString(this.DeltaDecimals, this.DeltaPercent, true);
					newDelta = this.targetDelta.ToString(this.DeltaDecimals, this.DeltaPercent, true);
				}
				else
				{
					oldDelta = Gui.FormatAmount(this.previousDelta, this.HandleHighAmount, (!this.DeltaForceFloor) ? Gui.Rounding.MidAwayFromZero : Gui.Rounding.None, true, this.DeltaDecimals);
					newDelta = Gui.FormatAmount(this.targetDelta, this.HandleHighAmount, (!this.DeltaForceFloor) ? Gui.Rounding.MidAwayFromZero : Gui.Rounding.None, true, this.DeltaDecimals);
				}
				changed |= (oldDelta != newDelta);
			}
			else if (changed)
			{
				this.targetDelta = delta;
				this.previousDelta = delta;
			}
			// During a running animation, new targets are picked up by UpdateValue on the next
			// frames, but currentTime is not reset, so the animation ends on its original
			// schedule.
			if (changed && !this.AnimationInProgress)
			{
				this.animationCoroutine = this.UpdateCoroutine(this.duration);
				base.StartCoroutine(this.animationCoroutine);
			}
			else
			{
				this.UpdateValue();
			}
		}
	}

	/// <summary>
	/// Draws before adding each frame's time. The final draw after the loop lands at or past
	/// Duration, which gives a factor of 1 for the Linear, EaseIn and EaseOut modes.
	/// </summary>
	private IEnumerator UpdateCoroutine(float updateDuration)
	{
		this.currentTime = 0f;
		while (this.currentTime < updateDuration)
		{
			this.UpdateValue();
			this.currentTime += Time.deltaTime;
			yield return null;
		}
		this.UpdateValue();
		this.previousValue = this.targetValue;
		this.previousDelta = this.targetDelta;
		this.animationCoroutine = null;
		if (this.OnAnimationCompleted != null)
		{
			this.OnAnimationCompleted();
		}
		yield break;
	}

	private void UpdateValue()
	{
		// With t = currentTime / Duration and Duration 1 at time 0.25: Linear gives 0.25, EaseIn
		// gives 0.0625, EaseOut gives 0.5, and Custom gives the curve at 0.25. Any other mode
		// stays at 0.
		float iTimedur = 1f / this.Duration;
		string s = string.Empty;
		float lerp = 0f;
		if (this.AnimationMode == AgeInterpolationMode.Linear)
		{
			lerp = this.currentTime * iTimedur;
		}
		else if (this.AnimationMode == AgeInterpolationMode.EaseIn)
		{
			lerp = this.currentTime * iTimedur;
			lerp *= lerp;
		}
		else if (this.AnimationMode == AgeInterpolationMode.EaseOut)
		{
			lerp = Mathf.Sqrt(this.currentTime * iTimedur);
		}
		else if (this.AnimationMode == AgeInterpolationMode.Custom)
		{
			lerp = this.AnimationCurve.Evaluate(this.currentTime * iTimedur);
		}
		lerp = Mathf.Clamp(lerp, 0f, 1f);
		float value = Mathf.Lerp(this.PreviousValue, this.TargetValue, lerp);
		if (this.ValueMode == ValueModeEnum.Percent)
		{
			s = value.ToString(this.ValueDecimals, this.ValuePercent, this.valueSigned);
		}
		else
		{
			s = Gui.FormatAmount(value, this.HandleHighAmount, (!this.ValueForceFloor) ? Gui.Rounding.MidAwayFromZero : Gui.Rounding.None, this.ValueSigned, this.ValueDecimals);
		}
		// The tint is plain ValueColor at the endpoints or when nothing changes. Otherwise the
		// weight (2·|0.5 − lerp|)² is 0 at lerp 0.5, which gives the full gain or loss colour, and
		// 0.25 at lerp 0.25.
		if (lerp == 0f || lerp == 1f || !this.TintGainAndLoss || this.PreviousValue == this.TargetValue)
		{
			this.Label.TintColor = this.ValueColor;
		}
		else
		{
			bool isGain = this.TargetValue > this.PreviousValue;
			float iLerp = 2f * Mathf.Abs(0.5f - lerp);
			iLerp *= iLerp;
			this.Label.TintColor = Color.Lerp((!isGain) ? this.negativeColor : this.positiveColor, this.ValueColor, iLerp);
		}
		string d = string.Empty;
		// The delta text starts with a space and is always signed. With a non-clear DeltaColor, it
		// is wrapped in colour keys and closed with "#REVERT#".
		if (this.displayDelta)
		{
			d = " ";
			float delta = Mathf.Lerp(this.PreviousDelta, this.TargetDelta, lerp);
			if (this.DeltaColor != Color.clear)
			{
				d += AgeUtils.ColorToHexaKey(this.deltaColor);
				if (lerp == 0f || lerp == 1f || !this.TintGainAndLoss || this.PreviousDelta == this.TargetDelta)
				{
					d += AgeUtils.ColorToHexaKey(this.deltaColor);
				}
				else
				{
					bool isGain2 = this.TargetDelta > this.PreviousDelta;
					float iLerp2 = 2f * Mathf.Abs(0.5f - lerp);
					iLerp2 *= iLerp2;
					d += AgeUtils.ColorToHexaKey(Color.Lerp((!isGain2) ? this.negativeColor : this.positiveColor, this.deltaColor, iLerp2));
				}
			}
			if (this.ValueMode == ValueModeEnum.Percent)
			{
				d += delta.ToString(this.DeltaDecimals, this.DeltaPercent, true);
			}
			else
			{
				d += Gui.FormatAmount(delta, this.HandleHighAmount, (!this.DeltaForceFloor) ? Gui.Rounding.MidAwayFromZero : Gui.Rounding.None, true, this.DeltaDecimals);
			}
			if (this.DeltaColor != Color.clear)
			{
				d += "#REVERT#";
			}
		}
		// With a separate deltaLabel the two texts are split; otherwise the delta is appended to
		// the value.
		if (this.deltaLabel != null)
		{
			this.Label.Text = s;
			this.deltaLabel.Text = d;
		}
		else
		{
			this.Label.Text = s + d;
		}
	}
}
