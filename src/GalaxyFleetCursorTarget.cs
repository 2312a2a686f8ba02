/*
 * Cursor target for a galaxy fleet. It views the garrison bound by its base as a GalaxyFleet,
 * refuses selection and highlight while that fleet is automated, and mirrors both states onto a
 * feedback component taken from the selector object. Highlighting also adds or removes its mouse
 * key. The feedback is loaded lazily and released in Release, after which it can be loaded again.
 */
#pragma warning disable 108

using Cyrotor;
using Cyrotor.Unity.Event;
using UnityEngine;

public class GalaxyFleetCursorTarget : GalaxyGarrisonCursorTarget
{
    private static readonly StaticString ClassNameMouseKey = "GalaxyFleetCursorTarget";

    [SerializeField]
    private GameObject selectorGameObject;

    private GalaxyHighlightAndSelectionFeedback highlightAndSelectionFeedback;

    private bool loaded;

    public GalaxyFleet GalaxyFleet
    {
        get
        {
            return this.GalaxyGarrison as GalaxyFleet;
        }
    }

    /// <summary>
    /// If the garrison is not a fleet, GalaxyFleet is null and only the base rules apply.
    /// </summary>
    public override bool ValidateSelection()
    {
        if (this.GalaxyFleet != null && this.GalaxyFleet.Fleet.IsAutomated)
        {
            return false;
        }

        return base.ValidateSelection();
    }

    public override bool ValidateHighlight()
    {
        if (this.GalaxyFleet != null && this.GalaxyFleet.Fleet.IsAutomated)
        {
            return false;
        }

        return base.ValidateHighlight();
    }

    public override void Release()
    {
        this.Unload();
        base.Release();
    }

    protected override void Awake()
    {
        base.Awake();
        this.LoadIFN();
    }

    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        base.OnSelectionChanged(previouslySelected, selected);
        this.LoadIFN();
        if (this.highlightAndSelectionFeedback)
        {
            this.highlightAndSelectionFeedback.Selected = selected;
        }
    }

    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
        this.LoadIFN();
        if (highlighted)
        {
            this.AddMouseKey(ClassNameMouseKey);
        }
        else
        {
            this.RemoveMouseKeyAdded();
        }
        if (this.highlightAndSelectionFeedback)
        {
            this.highlightAndSelectionFeedback.Highlighted = highlighted;
        }
    }

    #region Private Methods

    /// <summary>
    /// Without an assigned selector, loaded stays false, so every later call tries again.
    /// </summary>
    private void LoadIFN()
    {
        if (!this.loaded)
        {
            if (this.selectorGameObject == null)
            {
                return;
            }
            this.highlightAndSelectionFeedback = this.selectorGameObject.GetComponent<GalaxyHighlightAndSelectionFeedback>();
            this.loaded = true;
        }
    }

    /// <summary>
    /// Resetting loaded lets a later LoadIFN fetch the feedback afresh.
    /// </summary>
    private void Unload()
    {
        if (this.highlightAndSelectionFeedback != null)
        {
            this.highlightAndSelectionFeedback.Release();
            this.highlightAndSelectionFeedback = null;
        }
        this.loaded = false;
    }

    #endregion
}
