/*
 * Step indicator built from a row of radio-group marks, one per step. Next and Previous move the
 * selection and raise OnStepSwitched with the new index. Setup rebuilds the marks, selects the
 * starting one, fires the event, then sizes the table to its marks and centres it horizontally.
 * Only a count above one sets it up; otherwise IsSetUp stays false and StepNb reports 0.
 */
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;

public class StepSelector : GuiBehaviour
{
    public AgeTransform MarksTable;

    public GameObject MarkPrefab;

    public GuiRadioGroup RadioGroup;

    public event Action<int> OnStepSwitched;

    public bool IsSetUp { get; private set; }

    public bool HasNext
    {
        get
        {
            return this.CurrentSelection < (MarksTable.Children.Count - 1);
        }
    }

    public bool HasPrevious
    {
        get
        {
            return 0 < this.CurrentSelection;
        }
    }

    public int CurrentSelection
    {
        get
        {
            return this.RadioGroup.CurrentSelection;
        }
    }

    public int StepNb
    {
        get
        {
            return this.IsSetUp ? this.MarksTable.Children.Count : 0;
        }
    }

    public void Setup(int markNb, int currentMark = 0)
    {
        // Reset first, so a call with one or zero marks leaves the selector not set up and the old
        // marks in place.
        this.IsSetUp = false;

        if (markNb > 1)
        {
            // The group is unloaded and the old marks are destroyed and detached before new ones
            // are reserved. The group is loaded again afterwards.
            this.RadioGroup.Unload();
            this.MarksTable.DestroyAllChildren();
            this.MarksTable.transform.DetachChildren();

            MarksTable.ReserveChildren(markNb, MarkPrefab.transform, "Item");

            this.RadioGroup.Load();
            this.RadioGroup.CurrentSelection = currentMark;
            // The event also fires for the initial selection.
            this.OnStepPickedCb(this.CurrentSelection);

            var refMark = this.MarksTable.Children[0];
            // The width covers all marks plus the gaps between them, using the first mark's width.
            // Four marks 20 wide with spacing 10 give 3*10 + 4*20 = 110.
            this.MarksTable.Width = (this.MarksTable.HorizontalSpacing * (markNb - 1)) + (refMark.Width * markNb);
            this.MarksTable.ArrangeChildren(false);

            // Anchored at half the parent and shifted back by half its own width, which centres
            // it. A 110-wide table is shifted by -55.
            this.MarksTable.PercentLeft = 50.0f;
            this.MarksTable.PixelOffsetLeft = -0.5f * MarksTable.Width;
            this.IsSetUp = true;
        }
    }

    public void Next()
    {
        if (this.HasNext)
        {
            this.RadioGroup.CurrentSelection++;
            this.OnStepPickedCb(this.CurrentSelection);
        }
    }

    public void Previous()
    {
        if (this.HasPrevious)
        {
            this.RadioGroup.CurrentSelection--;
            this.OnStepPickedCb(this.CurrentSelection);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        this.IsSetUp = false;
    }

    private void OnStepPickedCb(int currentSelection)
    {
        if (this.OnStepSwitched != null)
        {
            this.OnStepSwitched(this.CurrentSelection);
        }
    }
}
