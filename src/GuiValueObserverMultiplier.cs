/*
 * Sets the target transform's alpha, position and size to stored base values multiplied by the
 * last observed value, each only when its multiply flag is on. Position and size are also scaled
 * by the current upscale factor. Changing a base value through its property, or receiving a new
 * observed value, reapplies all enabled products; changing a flag alone does not.
 */
using UnityEngine;

public class GuiValueObserverMultiplier : GuiValueObserver
{
    [SerializeField]
    private bool multiplyAlpha;

    [SerializeField]
    private bool multiplyX;

    [SerializeField]
    private bool multiplyY;

    [SerializeField]
    private bool multiplyWidth;

    [SerializeField]
    private bool multiplyHeight;

    [SerializeField]
    private float normalizedX;

    [SerializeField]
    private float normalizedY;

    [SerializeField]
    private float normalizedWidth;

    [SerializeField]
    private float normalizedHeight;


    /// <summary>
    /// Base alpha defaults to 1, so with MultiplyAlpha on, the alpha equals the observed value
    /// until this is changed.
    /// </summary>
    [SerializeField]
    private float alpha = 1f;


    #region AgeModifier 

    [AgeModifierTargetAttribute]
    public bool MultiplyAlpha
    {
        get
        {
            return this.multiplyAlpha;
        }
        set
        {
            this.multiplyAlpha = value;
        }
    }

    [AgeModifierTargetAttribute]
    public bool MultiplyX
    {
        get
        {
            return this.multiplyX;
        }
        set
        {
            this.multiplyX = value;
        }
    }

    [AgeModifierTargetAttribute]
    public bool MultiplyY
    {
        get
        {
            return this.multiplyY;
        }
        set
        {
            this.multiplyY = value;
        }
    }


    [AgeModifierTargetAttribute]
    public bool MultiplyWidth
    {
        get
        {
            return this.multiplyWidth;
        }
        set
        {
            this.multiplyWidth = value;
        }
    }

    [AgeModifierTargetAttribute]
    public bool MultiplyHeight
    {
        get
        {
            return this.multiplyHeight;
        }
        set
        {
            this.multiplyHeight = value;
        }
    }

    [AgeModifierTargetAttribute]
    public float Alpha
    {
        get
        {
            return this.alpha;
        }
        set
        {
            this.alpha = value;
            // Reapplies at once using the stored last value rather than waiting for a new observed
            // value.
            this.ApplyValue();
        }
    }

    [AgeModifierTargetAttribute]
    public float NormalizedX
    {
        get
        {
            return this.normalizedX;
        }
        set
        {
            this.normalizedX = value;
            this.ApplyValue();
        }
    }

    [AgeModifierTargetAttribute]
    public float NormalizedY
    {
        get
        {
            return this.normalizedY;
        }
        set
        {
            this.normalizedY = value;
            this.ApplyValue();
        }
    }

    [AgeModifierTargetAttribute]
    public float NormalizedWidth
    {
        get
        {
            return this.normalizedWidth;
        }
        set
        {
            this.normalizedWidth = value;
            this.ApplyValue();
        }
    }

    [AgeModifierTargetAttribute]
    public float NormalizedHeight
    {
        get
        {
            return this.normalizedHeight;
        }
        set
        {
            this.normalizedHeight = value;
            this.ApplyValue();
        }
    }


    /// <summary>
    /// Starts at 1 so base values apply unscaled before any value arrives; it is kept so the
    /// setters can reapply without a new value.
    /// </summary>
    private float lastValue = 1f;

    protected override void OnValueChanged(float value)
    {
        // Stored before applying so later base-value changes reuse it.
        this.lastValue = value;
        this.ApplyValue();
    }

    private void ApplyValue()
    {
        // Nothing is written while there is no target transform; the stored value is applied on
        // the next call.
        if (this.TargetAgeTransform != null)
        {
            if (this.MultiplyAlpha)
            {
                this.TargetAgeTransform.Alpha = this.Alpha * this.lastValue;
            }

            if (this.MultiplyX)
            {
                // NormalizedX 0.5, an observed value of 200 and an upscale factor of 2 give X =
                // 200.
                this.TargetAgeTransform.X = this.NormalizedX * this.lastValue * AgeUtils.CurrentUpscaleFactor();
            }

            if (this.MultiplyY)
            {
                this.TargetAgeTransform.Y = this.NormalizedY * this.lastValue * AgeUtils.CurrentUpscaleFactor();
            }

            if (this.MultiplyWidth)
            {
                this.TargetAgeTransform.Width = this.NormalizedWidth * this.lastValue * AgeUtils.CurrentUpscaleFactor();
            }

            if (this.MultiplyHeight)
            {
                this.TargetAgeTransform.Height = this.NormalizedHeight * this.lastValue * AgeUtils.CurrentUpscaleFactor();
            }
        }
    }
    #endregion


}
