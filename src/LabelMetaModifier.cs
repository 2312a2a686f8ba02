/*
 * Moves a GUI element between named layouts ("layers"), each stored as one slot in a set of
 * parallel per-channel lists, by writing to sibling modifier components and to the element's
 * transform. Awake looks up the alpha, position, anchor and arc modifiers once and records which
 * channels each one animates. If the upscale factor is not 1, it also rescales the stored pixel
 * targets in place. AnimateToLayer loads start values from the current state and end values from
 * the chosen slot, then starts each modifier. AnimateToLayerInstant and ResetToFirstLayer write
 * the targets straight onto the transform or arc. With VisibilityFilter on, a coroutine keeps the
 * element visible during a fade to zero and hides it afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;
using Coroutine = UnityEngine.Coroutine;

/// <summary>
/// Because of this attribute Unity also calls Awake in the editor, so the component lookups and the
/// upscale pass below run there as well.
/// </summary>
[ExecuteInEditMode]
public class LabelMetaModifier : GuiBehaviour
{
    public int LayersCount;
    /// <summary>
    /// When true, alpha changes also drive AgeTransform.Visible: a positive target shows the
    /// element at once, and a zero target hides it only after the alpha modifier's Duration has
    /// passed.
    /// </summary>
    public bool VisibilityFilter;

    /// <summary>
    /// Names of the layers; a name's position here is the slot read from every Target list below.
    /// IndexOf returns the first equal entry, so with duplicate names the later ones are never
    /// reached.
    /// </summary>
    public List<string> LayerDescriptorNames;
    /// <summary>
    /// Each Target list below holds one value per layer, in the same order as LayerDescriptorNames.
    /// A list is read only when its channel flag is set, and then it must have an entry at the
    /// chosen index. For example, with names ["Closed","Open"] and TargetAlphas [0, 1],
    /// AnimateToLayer("Open") fades toward 1.
    /// </summary>
    public List<float> TargetAlphas;
    public List<float> TargetPositionsX;
    public List<float> TargetPositionsY;
    public List<float> TargetPositionsWidth;
    public List<float> TargetPositionsHeight;
    public List<float> TargetAnchorsLeftPercent;
    public List<float> TargetAnchorsLeftMargin;
    public List<float> TargetAnchorsLeftOffset;
    public List<float> TargetAnchorsRightPercent;
    public List<float> TargetAnchorsRightMargin;
    public List<float> TargetAnchorsRightOffset;
    public List<float> TargetAnchorsTopPercent;
    public List<float> TargetAnchorsTopMargin;
    public List<float> TargetAnchorsTopOffset;
    public List<float> TargetAnchorsBottomPercent;
    public List<float> TargetAnchorsBottomMargin;
    public List<float> TargetAnchorsBottomOffset;
    public List<float> TargetArcRadius;
    public List<float> TargetArcThickness;

    /// <summary>
    /// Sibling components found once in Awake. Any of them may be null, and the channel flags below
    /// are false for every channel of a missing modifier.
    /// </summary>
    private AgeModifierAlpha alphaModifier;
    private AgeModifierPosition positionModifier;
    private AgeModifierAnchor anchorModifier;
    private AgeModifierArc arcModifier;
    /// <summary>
    /// Arc primitive whose Radius and Thickness are read and written directly. The arc flags are
    /// set only when both this and arcModifier exist.
    /// </summary>
    private AgePrimitiveArc arcComponent;

    /// <summary>
    /// Snapshot of which channels the modifiers animated when Awake ran. The layer methods copy
    /// these flags back onto the modifiers' Animate switches, so a switch changed on a modifier
    /// after Awake is overwritten by the next layer call.
    /// </summary>
    private bool hasChangingAlpha;
    private bool hasChangingX;
    private bool hasChangingY;
    private bool hasChangingWidth;
    private bool hasChangingHeight;
    private bool hasChangingLeftPercent;
    private bool hasChangingLeftMargin;
    private bool hasChangingLeftOffset;
    private bool hasChangingRightPercent;
    private bool hasChangingRightMargin;
    private bool hasChangingRightOffset;
    private bool hasChangingTopPercent;
    private bool hasChangingTopMargin;
    private bool hasChangingTopOffset;
    private bool hasChangingBottomPercent;
    private bool hasChangingBottomMargin;
    private bool hasChangingBottomOffset;
    private bool hasChangingArcRadius;
    private bool hasChangingArcThickness;

    /// <summary>
    /// True from the first step of DeferredHide until it hides the element. While it is true, no
    /// second hide is queued.
    /// </summary>
    private bool deferredHideInProgress;
    /// <summary>
    /// Handle kept so that a later positive alpha target can cancel the pending hide with
    /// StopCoroutine.
    /// </summary>
    private Coroutine deferredHideCoroutine;

    #region Public methods

    /// <summary>
    /// Jumps to the named layer without interpolation by assigning each enabled channel's target
    /// straight to the transform or arc. An unknown name gives index -1, and the call then does
    /// nothing.
    /// </summary>
    public void AnimateToLayerInstant(string targetLayerDescriptor)
    {
        // List<string>.IndexOf compares with ordinary string equality, so layer names are
        // case-sensitive.
        int targetLayerIndex = LayerDescriptorNames.IndexOf(targetLayerDescriptor);
        if (targetLayerIndex >= 0)
        {
            // Alpha is gated only by this flag, which is true exactly when alphaModifier was
            // found.
            if (hasChangingAlpha)
            {
                AgeTransform.Alpha = TargetAlphas[targetLayerIndex];
                if (VisibilityFilter)
                {
                    // A visible target cancels any pending hide first; otherwise that coroutine
                    // would still hide the element when its wait ends.
                    if (AgeTransform.Alpha > 0.0f)
                    {
                        if (deferredHideInProgress)
                        {
                            StopCoroutine(deferredHideCoroutine);
                            deferredHideCoroutine = null;
                            deferredHideInProgress = false;
                        }
                        AgeTransform.Visible = true;
                    }
                    else if (AgeTransform.Visible && !deferredHideInProgress)
                    {
                        // Even on this instant jump, Visible turns false only after
                        // alphaModifier.Duration seconds. If a hide is already pending, it is left
                        // running rather than restarted.
                        deferredHideCoroutine = StartCoroutine(DeferredHide(alphaModifier.Duration));
                    }
                }
            }
            if (positionModifier != null)
            {
                // The Animate switch is re-asserted from the Awake snapshot on every call,
                // although no animation is started here.
                positionModifier.AnimateX = hasChangingX;
                if (hasChangingX)
                {
                    // These targets are the values the upscale pass may already have scaled during
                    // Awake.
                    AgeTransform.X = TargetPositionsX[targetLayerIndex];
                }
                positionModifier.AnimateY = hasChangingY;
                if (hasChangingY)
                {
                    AgeTransform.Y = TargetPositionsY[targetLayerIndex];
                }
                positionModifier.AnimateWidth = hasChangingWidth;
                if (hasChangingWidth)
                {
                    AgeTransform.Width = TargetPositionsWidth[targetLayerIndex];
                }
                positionModifier.AnimateHeight = hasChangingHeight;
                if (hasChangingHeight)
                {
                    AgeTransform.Height = TargetPositionsHeight[targetLayerIndex];
                }
            }
            if (anchorModifier != null)
            {
                anchorModifier.AnimateLeft = hasChangingLeftPercent;
                if (hasChangingLeftPercent)
                {
                    AgeTransform.PercentLeft = TargetAnchorsLeftPercent[targetLayerIndex];
                }
                anchorModifier.AnimateLeftMargin = hasChangingLeftMargin;
                if (hasChangingLeftMargin)
                {
                    AgeTransform.PixelMarginLeft = TargetAnchorsLeftMargin[targetLayerIndex];
                }
                anchorModifier.AnimateLeftOffset = hasChangingLeftOffset;
                if (hasChangingLeftOffset)
                {
                    AgeTransform.PixelOffsetLeft = TargetAnchorsLeftOffset[targetLayerIndex];
                }
                anchorModifier.AnimateRight = hasChangingRightPercent;
                if (hasChangingRightPercent)
                {
                    AgeTransform.PercentRight = TargetAnchorsRightPercent[targetLayerIndex];
                }
                anchorModifier.AnimateRightMargin = hasChangingRightMargin;
                if (hasChangingRightMargin)
                {
                    AgeTransform.PixelMarginRight = TargetAnchorsRightMargin[targetLayerIndex];
                }
                anchorModifier.AnimateRightOffset = hasChangingRightOffset;
                if (hasChangingRightOffset)
                {
                    AgeTransform.PixelOffsetRight = TargetAnchorsRightOffset[targetLayerIndex];
                }
                anchorModifier.AnimateTop = hasChangingTopPercent;
                if (hasChangingTopPercent)
                {
                    AgeTransform.PercentTop = TargetAnchorsTopPercent[targetLayerIndex];
                }
                anchorModifier.AnimateTopMargin = hasChangingTopMargin;
                if (hasChangingTopMargin)
                {
                    AgeTransform.PixelMarginTop = TargetAnchorsTopMargin[targetLayerIndex];
                }
                anchorModifier.AnimateTopOffset = hasChangingTopOffset;
                if (hasChangingTopOffset)
                {
                    AgeTransform.PixelOffsetTop = TargetAnchorsTopOffset[targetLayerIndex];
                }
                anchorModifier.AnimateBottom = hasChangingBottomPercent;
                if (hasChangingBottomPercent)
                {
                    AgeTransform.PercentBottom = TargetAnchorsBottomPercent[targetLayerIndex];
                }
                anchorModifier.AnimateBottomMargin = hasChangingBottomMargin;
                if (hasChangingBottomMargin)
                {
                    AgeTransform.PixelMarginBottom = TargetAnchorsBottomMargin[targetLayerIndex];
                }
                anchorModifier.AnimateBottomOffset = hasChangingBottomOffset;
                if (hasChangingBottomOffset)
                {
                    AgeTransform.PixelOffsetBottom = TargetAnchorsBottomOffset[targetLayerIndex];
                }
            }
            // When arcModifier exists but arcComponent does not, both arc flags are false, so
            // arcComponent is never dereferenced.
            if (arcModifier != null)
            {
                arcModifier.AnimateRadius = hasChangingArcRadius;
                if (hasChangingArcRadius)
                {
                    // Arc targets are left out of the upscale pass, so they are applied as
                    // authored.
                    arcComponent.Radius = TargetArcRadius[targetLayerIndex];
                }
                arcModifier.AnimateThickness = hasChangingArcThickness;
                if (hasChangingArcThickness)
                {
                    arcComponent.Thickness = TargetArcThickness[targetLayerIndex];
                }
            }
        }
    }

    /// <summary>
    /// Starts an interpolated move to the named layer. For each enabled channel, the modifier's
    /// Start is read from the live value at call time and its End from the layer's slot; then each
    /// present modifier's StartAnimation runs. Start therefore does not come from the previous
    /// layer's slot. An unknown name does nothing.
    /// </summary>
    public void AnimateToLayer(string targetLayerDescriptor)
    {
        int targetLayerIndex = LayerDescriptorNames.IndexOf(targetLayerDescriptor);
        if (targetLayerIndex >= 0)
        {
            if (hasChangingAlpha)
            {
                // Example: at Alpha 0.4 with a layer target of 0, the fade is set from 0.4 to 0,
                // and with VisibilityFilter on a DeferredHide of alphaModifier.Duration seconds is
                // queued.
                alphaModifier.StartAlpha = AgeTransform.Alpha;
                alphaModifier.EndAlpha = TargetAlphas[targetLayerIndex];
                if (VisibilityFilter)
                {
                    // The check uses the end alpha, not the current one, so a fade in from 0 makes
                    // the element visible before the fade starts.
                    if (alphaModifier.EndAlpha > 0.0f)
                    {
                        if (deferredHideInProgress)
                        {
                            StopCoroutine(deferredHideCoroutine);
                            deferredHideCoroutine = null;
                            deferredHideInProgress = false;
                        }
                        AgeTransform.Visible = true;
                    }
                    else if (AgeTransform.Visible && !deferredHideInProgress)
                    {
                        deferredHideCoroutine = StartCoroutine(DeferredHide(alphaModifier.Duration));
                    }
                }
                // The modifier receives its start, its end and the visibility decision before
                // StartAnimation is called.
                alphaModifier.StartAnimation();
            }
            if (positionModifier != null)
            {
                positionModifier.AnimateX = hasChangingX;
                if (hasChangingX)
                {
                    // Position start values come from AgeTransform.Position, while
                    // AnimateToLayerInstant and ResetToFirstLayer write through X, Y, Width and
                    // Height.
                    positionModifier.StartX = AgeTransform.Position.x;
                    positionModifier.EndX = TargetPositionsX[targetLayerIndex];
                }
                positionModifier.AnimateY = hasChangingY;
                if (hasChangingY)
                {
                    positionModifier.StartY = AgeTransform.Position.y;
                    positionModifier.EndY = TargetPositionsY[targetLayerIndex];
                }
                positionModifier.AnimateWidth = hasChangingWidth;
                if (hasChangingWidth)
                {
                    positionModifier.StartWidth = AgeTransform.Position.width;
                    positionModifier.EndWidth = TargetPositionsWidth[targetLayerIndex];
                }
                positionModifier.AnimateHeight = hasChangingHeight;
                if (hasChangingHeight)
                {
                    positionModifier.StartHeight = AgeTransform.Position.height;
                    positionModifier.EndHeight = TargetPositionsHeight[targetLayerIndex];
                }
                // StartAnimation is called whenever the modifier exists, even when all four
                // position flags are false.
                positionModifier.StartAnimation();
            }
            if (anchorModifier != null)
            {
                // Each anchor side has three channels: percent, pixel margin and pixel offset,
                // each with its own flag and list.
                anchorModifier.AnimateLeft = hasChangingLeftPercent;
                if (hasChangingLeftPercent)
                {
                    anchorModifier.StartLeft = AgeTransform.PercentLeft;
                    anchorModifier.EndLeft = TargetAnchorsLeftPercent[targetLayerIndex];
                }
                anchorModifier.AnimateLeftMargin = hasChangingLeftMargin;
                if (hasChangingLeftMargin)
                {
                    anchorModifier.StartLeftMargin = AgeTransform.PixelMarginLeft;
                    anchorModifier.EndLeftMargin = TargetAnchorsLeftMargin[targetLayerIndex];
                }
                anchorModifier.AnimateLeftOffset = hasChangingLeftOffset;
                if (hasChangingLeftOffset)
                {
                    anchorModifier.StartLeftOffset = AgeTransform.PixelOffsetLeft;
                    anchorModifier.EndLeftOffset = TargetAnchorsLeftOffset[targetLayerIndex];
                }
                anchorModifier.AnimateRight = hasChangingRightPercent;
                if (hasChangingRightPercent)
                {
                    anchorModifier.StartRight = AgeTransform.PercentRight;
                    anchorModifier.EndRight = TargetAnchorsRightPercent[targetLayerIndex];
                }
                anchorModifier.AnimateRightMargin = hasChangingRightMargin;
                if (hasChangingRightMargin)
                {
                    anchorModifier.StartRightMargin = AgeTransform.PixelMarginRight;
                    anchorModifier.EndRightMargin = TargetAnchorsRightMargin[targetLayerIndex];
                }
                anchorModifier.AnimateRightOffset = hasChangingRightOffset;
                if (hasChangingRightOffset)
                {
                    anchorModifier.StartRightOffset = AgeTransform.PixelOffsetRight;
                    anchorModifier.EndRightOffset = TargetAnchorsRightOffset[targetLayerIndex];
                }
                anchorModifier.AnimateTop = hasChangingTopPercent;
                if (hasChangingTopPercent)
                {
                    anchorModifier.StartTop = AgeTransform.PercentTop;
                    anchorModifier.EndTop = TargetAnchorsTopPercent[targetLayerIndex];
                }
                anchorModifier.AnimateTopMargin = hasChangingTopMargin;
                if (hasChangingTopMargin)
                {
                    anchorModifier.StartTopMargin = AgeTransform.PixelMarginTop;
                    anchorModifier.EndTopMargin = TargetAnchorsTopMargin[targetLayerIndex];
                }
                anchorModifier.AnimateTopOffset = hasChangingTopOffset;
                if (hasChangingTopOffset)
                {
                    anchorModifier.StartTopOffset = AgeTransform.PixelOffsetTop;
                    anchorModifier.EndTopOffset = TargetAnchorsTopOffset[targetLayerIndex];
                }
                anchorModifier.AnimateBottom = hasChangingBottomPercent;
                if (hasChangingBottomPercent)
                {
                    anchorModifier.StartBottom = AgeTransform.PercentBottom;
                    anchorModifier.EndBottom = TargetAnchorsBottomPercent[targetLayerIndex];
                }
                anchorModifier.AnimateBottomMargin = hasChangingBottomMargin;
                if (hasChangingBottomMargin)
                {
                    anchorModifier.StartBottomMargin = AgeTransform.PixelMarginBottom;
                    anchorModifier.EndBottomMargin = TargetAnchorsBottomMargin[targetLayerIndex];
                }
                anchorModifier.AnimateBottomOffset = hasChangingBottomOffset;
                if (hasChangingBottomOffset)
                {
                    anchorModifier.StartBottomOffset = AgeTransform.PixelOffsetBottom;
                    anchorModifier.EndBottomOffset = TargetAnchorsBottomOffset[targetLayerIndex];
                }
                // As with position, the animation is started whenever anchorModifier exists.
                anchorModifier.StartAnimation();
            }
            // If arcModifier exists without arcComponent, both flags are false and only
            // StartAnimation is called.
            if (arcModifier != null)
            {
                arcModifier.AnimateRadius = hasChangingArcRadius;
                if (hasChangingArcRadius)
                {
                    arcModifier.StartRadius = arcComponent.Radius;
                    arcModifier.EndRadius = TargetArcRadius[targetLayerIndex];
                }
                arcModifier.AnimateThickness = hasChangingArcThickness;
                if (hasChangingArcThickness)
                {
                    arcModifier.StartThickness = arcComponent.Thickness;
                    arcModifier.EndThickness = TargetArcThickness[targetLayerIndex];
                }
                arcModifier.StartAnimation();
            }
        }
    }

    /// <summary>
    /// Writes slot 0 of every enabled channel directly; it sets no modifier switches and starts no
    /// animation. Each enabled channel's list must hold at least one entry, or the index 0 read
    /// throws. Visibility is set at once from the new alpha rather than through DeferredHide.
    /// </summary>
    public void ResetToFirstLayer()
    {
        if (hasChangingAlpha)
        {
            AgeTransform.Alpha = TargetAlphas[0];
            if (VisibilityFilter)
            {
                // Example: a TargetAlphas[0] of 0 hides the element immediately, and 0.5 shows it.
                AgeTransform.Visible = (AgeTransform.Alpha > 0.0f);
            }
        }
        if (hasChangingX)
        {
            AgeTransform.X = TargetPositionsX[0];
        }
        if (hasChangingY)
        {
            AgeTransform.Y = TargetPositionsY[0];
        }
        if (hasChangingWidth)
        {
            AgeTransform.Width = TargetPositionsWidth[0];
        }
        if (hasChangingHeight)
        {
            AgeTransform.Height = TargetPositionsHeight[0];
        }
        if (hasChangingLeftPercent)
        {
            AgeTransform.PercentLeft = TargetAnchorsLeftPercent[0];
        }
        if (hasChangingLeftMargin)
        {
            AgeTransform.PixelMarginLeft = TargetAnchorsLeftMargin[0];
        }
        if (hasChangingLeftOffset)
        {
            AgeTransform.PixelOffsetLeft = TargetAnchorsLeftOffset[0];
        }
        if (hasChangingRightPercent)
        {
            AgeTransform.PercentRight = TargetAnchorsRightPercent[0];
        }
        if (hasChangingRightMargin)
        {
            AgeTransform.PixelMarginRight = TargetAnchorsRightMargin[0];
        }
        if (hasChangingRightOffset)
        {
            AgeTransform.PixelOffsetRight = TargetAnchorsRightOffset[0];
        }
        if (hasChangingTopPercent)
        {
            AgeTransform.PercentTop = TargetAnchorsTopPercent[0];
        }
        if (hasChangingTopMargin)
        {
            AgeTransform.PixelMarginTop = TargetAnchorsTopMargin[0];
        }
        if (hasChangingTopOffset)
        {
            AgeTransform.PixelOffsetTop = TargetAnchorsTopOffset[0];
        }
        if (hasChangingBottomPercent)
        {
            AgeTransform.PercentBottom = TargetAnchorsBottomPercent[0];
        }
        if (hasChangingBottomMargin)
        {
            AgeTransform.PixelMarginBottom = TargetAnchorsBottomMargin[0];
        }
        if (hasChangingBottomOffset)
        {
            AgeTransform.PixelOffsetBottom = TargetAnchorsBottomOffset[0];
        }
        if (hasChangingArcRadius)
        {
            arcComponent.Radius = TargetArcRadius[0];
        }
        if (hasChangingArcThickness)
        {
            arcComponent.Thickness = TargetArcThickness[0];
        }
    }

    #endregion

    #region GuiBehaviour

    /// <summary>
    /// Replaces null lists with empty ones, looks up the sibling modifiers and snapshots their
    /// Animate switches, then applies the upscale pass. The public methods read the flags set here,
    /// so they depend on Awake having run first.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // With an empty LayerDescriptorNames, IndexOf returns -1 and the layer calls do nothing,
        // instead of failing on a null list.
        LayerDescriptorNames = (LayerDescriptorNames != null) ? LayerDescriptorNames : new List<string>();
        TargetAlphas = (TargetAlphas != null) ? TargetAlphas : new List<float>();
        TargetPositionsX = (TargetPositionsX != null) ? TargetPositionsX : new List<float>();
        TargetPositionsY = (TargetPositionsY != null) ? TargetPositionsY : new List<float>();
        TargetPositionsWidth = (TargetPositionsWidth != null) ? TargetPositionsWidth : new List<float>();
        TargetPositionsHeight = (TargetPositionsHeight != null) ? TargetPositionsHeight : new List<float>();
        TargetAnchorsLeftPercent = (TargetAnchorsLeftPercent != null) ? TargetAnchorsLeftPercent : new List<float>();
        TargetAnchorsLeftMargin = (TargetAnchorsLeftMargin != null) ? TargetAnchorsLeftMargin : new List<float>();
        TargetAnchorsLeftOffset = (TargetAnchorsLeftOffset != null) ? TargetAnchorsLeftOffset : new List<float>();
        TargetAnchorsRightPercent = (TargetAnchorsRightPercent != null) ? TargetAnchorsRightPercent : new List<float>();
        TargetAnchorsRightMargin = (TargetAnchorsRightMargin != null) ? TargetAnchorsRightMargin : new List<float>();
        TargetAnchorsRightOffset = (TargetAnchorsRightOffset != null) ? TargetAnchorsRightOffset : new List<float>();
        TargetAnchorsTopPercent = (TargetAnchorsTopPercent != null) ? TargetAnchorsTopPercent : new List<float>();
        TargetAnchorsTopMargin = (TargetAnchorsTopMargin != null) ? TargetAnchorsTopMargin : new List<float>();
        TargetAnchorsTopOffset = (TargetAnchorsTopOffset != null) ? TargetAnchorsTopOffset : new List<float>();
        TargetAnchorsBottomPercent = (TargetAnchorsBottomPercent != null) ? TargetAnchorsBottomPercent : new List<float>();
        TargetAnchorsBottomMargin = (TargetAnchorsBottomMargin != null) ? TargetAnchorsBottomMargin : new List<float>();
        TargetAnchorsBottomOffset = (TargetAnchorsBottomOffset != null) ? TargetAnchorsBottomOffset : new List<float>();
        TargetArcRadius = (TargetArcRadius != null) ? TargetArcRadius : new List<float>();

        alphaModifier = GetComponent<AgeModifierAlpha>();
        // Alpha has no per-channel switch; finding the modifier alone enables the alpha channel.
        hasChangingAlpha = (alphaModifier != null);
        positionModifier = GetComponent<AgeModifierPosition>();
        hasChangingX = (positionModifier != null) && positionModifier.AnimateX;
        hasChangingY = (positionModifier != null) && positionModifier.AnimateY;
        hasChangingWidth = (positionModifier != null) && positionModifier.AnimateWidth;
        hasChangingHeight = (positionModifier != null) && positionModifier.AnimateHeight;
        anchorModifier = GetComponent<AgeModifierAnchor>();
        hasChangingLeftPercent = (anchorModifier != null) && anchorModifier.AnimateLeft;
        hasChangingLeftMargin = (anchorModifier != null) && anchorModifier.AnimateLeftMargin;
        hasChangingLeftOffset = (anchorModifier != null) && anchorModifier.AnimateLeftOffset;
        hasChangingRightPercent = (anchorModifier != null) && anchorModifier.AnimateRight;
        hasChangingRightMargin = (anchorModifier != null) && anchorModifier.AnimateRightMargin;
        hasChangingRightOffset = (anchorModifier != null) && anchorModifier.AnimateRightOffset;
        hasChangingTopPercent = (anchorModifier != null) && anchorModifier.AnimateTop;
        hasChangingTopMargin = (anchorModifier != null) && anchorModifier.AnimateTopMargin;
        hasChangingTopOffset = (anchorModifier != null) && anchorModifier.AnimateTopOffset;
        hasChangingBottomPercent = (anchorModifier != null) && anchorModifier.AnimateBottom;
        hasChangingBottomMargin = (anchorModifier != null) && anchorModifier.AnimateBottomMargin;
        hasChangingBottomOffset = (anchorModifier != null) && anchorModifier.AnimateBottomOffset;
        arcModifier = GetComponent<AgeModifierArc>();
        arcComponent = GetComponent<AgePrimitiveArc>();
        // Both the modifier and the primitive are required, since the arc values are read and
        // written on arcComponent.
        hasChangingArcRadius = (arcModifier != null) && (arcComponent != null) && arcModifier.AnimateRadius;
        hasChangingArcThickness = (arcModifier != null) && (arcComponent != null) && arcModifier.AnimateThickness;
        // At factor 1 the pass is skipped. Any other factor scales the pixel targets here, in
        // place, so a second pass over the same lists would compound: a 10 at factor 1.5 becomes
        // 15, then 22 (22.5 rounds to the even neighbour).
        if (AgeUtils.CurrentUpscaleFactor() != 1.0f)
        {
            OnApplyHighDefinition(AgeUtils.CurrentUpscaleFactor());
        }
    }

    #endregion

    #region Private and protected methods

    /// <summary>
    /// Multiplies the stored targets of each enabled channel by the scale and rounds to whole
    /// values. For example, with a scale of 1.5, 10 becomes 15, and 7 becomes 10.5, which rounds to
    /// 10 because Mathf.Round sends .5 to the even neighbour. Alphas, arc values and percent
    /// anchors are not touched.
    /// </summary>
    private void OnApplyHighDefinition(float scale)
    {
        // When the transform is marked FixedSize, no target is scaled at all.
        if (!GetComponent<AgeTransform>().FixedSize)
        {
            if (hasChangingX)
            {
                // Only lists of enabled channels are scaled; a list for a disabled channel keeps
                // its authored values even if it has entries.
                for (int index = 0; index < TargetPositionsX.Count; ++index)
                {
                    TargetPositionsX[index] = Mathf.Round(scale * TargetPositionsX[index]);
                }
            }
            if (hasChangingY)
            {
                for (int index = 0; index < TargetPositionsY.Count; ++index)
                {
                    TargetPositionsY[index] = Mathf.Round(scale * TargetPositionsY[index]);
                }
            }
            if (hasChangingWidth)
            {
                for (int index = 0; index < TargetPositionsWidth.Count; ++index)
                {
                    TargetPositionsWidth[index] = Mathf.Round(scale * TargetPositionsWidth[index]);
                }
            }
            if (hasChangingHeight)
            {
                for (int index = 0; index < TargetPositionsHeight.Count; ++index)
                {
                    TargetPositionsHeight[index] = Mathf.Round(scale * TargetPositionsHeight[index]);
                }
            }
            // Percent anchors are fractions of the parent, so they keep their authored values.
            if (hasChangingLeftMargin)
            {
                for (int index = 0; index < TargetAnchorsLeftMargin.Count; ++index)
                {
                    TargetAnchorsLeftMargin[index] = Mathf.Round(scale * TargetAnchorsLeftMargin[index]);
                }
            }
            if (hasChangingLeftOffset)
            {
                for (int index = 0; index < TargetAnchorsLeftOffset.Count; ++index)
                {
                    TargetAnchorsLeftOffset[index] = Mathf.Round(scale * TargetAnchorsLeftOffset[index]);
                }
            }
            if (hasChangingRightMargin)
            {
                for (int index = 0; index < TargetAnchorsRightMargin.Count; ++index)
                {
                    TargetAnchorsRightMargin[index] = Mathf.Round(scale * TargetAnchorsRightMargin[index]);
                }
            }
            if (hasChangingRightOffset)
            {
                for (int index = 0; index < TargetAnchorsRightOffset.Count; ++index)
                {
                    TargetAnchorsRightOffset[index] = Mathf.Round(scale * TargetAnchorsRightOffset[index]);
                }
            }
            if (hasChangingTopMargin)
            {
                for (int index = 0; index < TargetAnchorsTopMargin.Count; ++index)
                {
                    TargetAnchorsTopMargin[index] = Mathf.Round(scale * TargetAnchorsTopMargin[index]);
                }
            }
            if (hasChangingTopOffset)
            {
                for (int index = 0; index < TargetAnchorsTopOffset.Count; ++index)
                {
                    TargetAnchorsTopOffset[index] = Mathf.Round(scale * TargetAnchorsTopOffset[index]);
                }
            }
            if (hasChangingBottomMargin)
            {
                for (int index = 0; index < TargetAnchorsBottomMargin.Count; ++index)
                {
                    TargetAnchorsBottomMargin[index] = Mathf.Round(scale * TargetAnchorsBottomMargin[index]);
                }
            }
            if (hasChangingBottomOffset)
            {
                for (int index = 0; index < TargetAnchorsBottomOffset.Count; ++index)
                {
                    TargetAnchorsBottomOffset[index] = Mathf.Round(scale * TargetAnchorsBottomOffset[index]);
                }
            }
        }
    }

    /// <summary>
    /// Started by the layer methods when a zero alpha target is set under VisibilityFilter.
    /// StartCoroutine runs it up to its first yield at once, so the pending flag is already true
    /// when StartCoroutine returns.
    /// </summary>
    private IEnumerator DeferredHide(float duration)
    {
        deferredHideInProgress = true;
        // WaitForSeconds counts scaled game time, so the hide is delayed further when
        // Time.timeScale is below 1 and never comes while it is 0.
        yield return new WaitForSeconds(duration);
        // If the coroutine is stopped during the wait, these lines never run; the layer methods
        // that stop it clear the flag and the handle themselves.
        AgeTransform.Visible = false;
        deferredHideInProgress = false;
        deferredHideCoroutine = null;
    }

    #endregion
}
