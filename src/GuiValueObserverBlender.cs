/*
 * Drives a target transform from an observed value by piecewise linear interpolation between
 * keyframes in ControlArray, each keyed by a ZoomFactor. When the value lies between two
 * consecutive keyframes, each enabled blend flag updates its property from that pair. Position and
 * size are scaled by the current upscale factor, and visibility is blended as 0 or 1, then
 * thresholded at one half. The flags and the array are exposed as properties marked as modifier
 * targets.
 */
using System;
using Cyrotor;
using UnityEngine;

public class GuiValueObserverBlender : GuiValueObserver
{
	[Serializable]
	public struct ControlData
	{
		/// <summary>
		/// Keys should ascend through the array for the interval search to match; a value below the
		/// first key or above the last leaves the transform unchanged.
		/// </summary>
		public float ZoomFactor;

        public bool Visible;

		public float Alpha;

		public float X;

		public float Y;

		public float Width;

		public float Height;
	}

	[SerializeField]
	private bool blendVisible;

	[SerializeField]
	private bool blendAlpha;

    [SerializeField]
    private bool blendX;

    [SerializeField]
    private bool blendY;

    [SerializeField]
    private bool blendWidth;

    [SerializeField]
    private bool blendHeight;

    [SerializeField]
    private ControlData[] controlArray;
    
    #region AgeModifier 

    [AgeModifierTargetAttribute]
    public bool BlendVisible
    {
        get
        {
            return this.blendVisible;
        }
        set
        {
            this.blendVisible = value;
        }
    }

    [AgeModifierTargetAttribute]
    public bool BlendAlpha
    {
        get
        {
            return this.blendAlpha;
        }
        set
        {
            this.blendAlpha = value;
        }
    }

    [AgeModifierTargetAttribute]
    public bool BlendX
    {
        get
        {
            return this.blendX;
        }
        set
        {
            this.blendX = value;
        }
    }

    [AgeModifierTargetAttribute]
    public bool BlendY
    {
        get
        {
            return this.blendY;
        }
        set
        {
            this.blendY = value;
        }
    }

    [AgeModifierTargetAttribute]
    public bool BlendWidth
    {
        get
        {
            return this.blendWidth;
        }
        set
        {
            this.blendWidth = value;
        }
    }

    [AgeModifierTargetAttribute]
    public bool BlendHeight
    {
        get
        {
            return this.blendHeight;
        }
        set
        {
            this.blendHeight = value;
        }
    }

    [AgeModifierTargetAttribute]
    public ControlData[] ControlArray
    {
        get
        {
            return this.controlArray;
        }
        set
        {
            this.controlArray = value;
        }
    }

    #endregion

    protected override void OnValueChanged(float value)
    {
        if (this.ControlArray != null && this.ControlArray.Length > 0)
        {
            for (int index = 0; index < this.ControlArray.Length; index++)
            {
                // Every interval is tested, so a value exactly on a shared key matches two
                // intervals; the later write stays, and both give the same result at that key.
                if ((index < this.ControlArray.Length - 1) && value >= this.ControlArray[index].ZoomFactor && value <= this.ControlArray[index + 1].ZoomFactor)
                {
                    // Position of the value within the interval, from 0 to 1; keys 1 and 3 with a
                    // value of 2 give 0.5.
                    float multFactor = (value - this.ControlArray[index].ZoomFactor) / (this.ControlArray[index + 1].ZoomFactor - this.ControlArray[index].ZoomFactor);

                    if (this.BlendVisible)
                    {
                        // Going from a visible key to a hidden one, the transform stays visible up
                        // to and including a factor of 0.5; going the other way, it becomes
                        // visible from 0.5 on.
                        this.TargetAgeTransform.Visible = Mathf.Lerp(this.ControlArray[index].Visible ? 1f : 0f, this.ControlArray[index + 1].Visible ? 1f : 0f, multFactor) >= 0.5f ? true : false;
                    }

                    if (this.BlendAlpha)
                    {
                        this.TargetAgeTransform.Alpha = Mathf.Lerp(this.ControlArray[index].Alpha, this.ControlArray[index + 1].Alpha, multFactor);
                    }

                    if (this.BlendX)
                    {
                        // Keyframe positions are in unscaled units; X keys 0 and 100 at a factor
                        // of 0.25 give 25 times the upscale factor.
                        this.TargetAgeTransform.X = AgeUtils.CurrentUpscaleFactor() * Mathf.Lerp(this.ControlArray[index].X, this.ControlArray[index + 1].X, multFactor);
                    }

                    if (this.BlendY)
                    {
                        this.TargetAgeTransform.Y = AgeUtils.CurrentUpscaleFactor() * Mathf.Lerp(this.ControlArray[index].Y, this.ControlArray[index + 1].Y, multFactor);
                    }

                    if (this.BlendWidth)
                    {
                        this.TargetAgeTransform.Width = AgeUtils.CurrentUpscaleFactor() * Mathf.Lerp(this.ControlArray[index].Width, this.ControlArray[index + 1].Width, multFactor);
                    }

                    if (this.BlendHeight)
                    {
                        this.TargetAgeTransform.Height = AgeUtils.CurrentUpscaleFactor() * Mathf.Lerp(this.ControlArray[index].Height, this.ControlArray[index + 1].Height, multFactor);
                    }
                }
            }
        }
    }
}
