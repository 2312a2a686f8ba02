/*
 * Groups several fleet labels into one combined label, hiding each member and showing a single
 * garrison button bar at their averaged world position. Members are subscribed to on AddLabel and
 * unsubscribed on removal. Their anchor moves, fleet updates and unbinding feed back through
 * PositionDirty, Dirty and RemoveLabel. The group counts as bound only while it holds two or more
 * labels. When one member would remain, the whole group dissolves, and EmptyMergedLabel is raised
 * once it reaches zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class MergedFleetLabels : BaseLabelWithPole
{
	public override bool IsBound
	{
		get
		{
			return this.mergedLabels.Count > 1;
		}
	}

	public bool PositionDirty { get; private set; }

	public event Action<MergedFleetLabels> SubAnchorsMoved;

	public event Action<FleetLabel> LabelUnmerged;

	public event Action<MergedFleetLabels> EmptyMergedLabel;

	/// <summary>
	/// Clears PositionDirty because no members have been added yet.
	/// </summary>
	public void Bind(FleetLabelsWindow window)
	{
		base.Bind(window, null);
		this.PositionDirty = false;
	}

	public override void Unbind()
	{
		this.CenterTooltip.ReleaseData();
		this.RemoveAllLabels();
	}

	/// <summary>
	/// The member is hidden so that only the merged label shows it. Both flags are set so the next
	/// pass rebuilds the button bar and recomputes the centre.
	/// </summary>
	public void AddLabel(FleetLabel label)
	{
		label.Hide(true);
		label.AnchorMoved += this.FleetLabel_PositionAndSizeRefreshed;
		label.FleetUpdated += this.FleetLabel_FleetRefreshed;
		label.LabelUnbound += this.FleetLabel_Unbound;
		this.mergedLabels.Add(label);
		label.IsMerged = true;
		this.Dirty = true;
		this.PositionDirty = true;
	}

	/// <summary>
	/// Places the label at the mean of the member fleets' world positions: fleets at (0,0,0) and
	/// (4,0,2) give (2,0,1). With no members, the base placement is skipped and only the flag is
	/// cleared.
	/// </summary>
	public override void RefreshPositionAndSize()
	{
		Vector3 zero = Vector3.zero;
		for (int i = 0; i < this.mergedLabels.Count; i++)
		{
			zero += this.mergedLabels[i].GalaxyFleet.transform.position;
		}
		if (this.mergedLabels.Count > 0)
		{
			zero /= (float)this.mergedLabels.Count;
			base.RefreshPositionAndSize(zero);
		}
		this.PositionDirty = false;
	}

	/// <summary>
	/// isClearingAllLabels guards against re-entry, since RemoveLabel calls back here once a single
	/// label is left. Removal repeats for up to 10 passes while members remain, and the result is
	/// then asserted to be empty.
	/// </summary>
	public void RemoveAllLabels()
	{
		if (!this.isClearingAllLabels)
		{
			this.isClearingAllLabels = true;
			uint passCount = 0u;
			do
			{
				for (int i = this.mergedLabels.Count - 1; i >= 0; i--)
				{
					this.RemoveLabel(i);
				}
				passCount += 1u;
			}
			while (passCount < 10u && this.mergedLabels.Count > 0);
			Gui.Assert(this.mergedLabels.Count == 0, string.Empty);
		}
		this.isClearingAllLabels = false;
	}

	/// <summary>
	/// Gives the button bar's screen rectangle: the bar's local offset added to this label's
	/// position, using the bar's own width and height.
	/// </summary>
	public void ComputeBoundingBox(ref Rect rect)
	{
		rect.Set(base.AgeTransform.X + this.GarrisonsButtons.AgeTransform.X, base.AgeTransform.Y + this.GarrisonsButtons.AgeTransform.Y, this.GarrisonsButtons.AgeTransform.Width, this.GarrisonsButtons.AgeTransform.Height);
	}

	/// <summary>
	/// Drops members whose own bounding box no longer overlaps the button bar. It walks backward so
	/// RemoveAt does not shift entries not yet visited. It stops once the group is no longer bound,
	/// because by then the remaining label has already been removed.
	/// </summary>
	public void ClearDissociatedLabels()
	{
		Rect rect = default(Rect);
		Rect rhs = default(Rect);
		this.ComputeBoundingBox(ref rect);
		for (int i = this.mergedLabels.Count - 1; i >= 0; i--)
		{
			FleetLabel fleetLabel = this.mergedLabels[i];
			fleetLabel.ComputeBoundingBox(ref rhs);
			if (!rect.Overlaps(rhs))
			{
				this.RemoveLabel(i);
				if (!this.IsBound)
				{
					return;
				}
			}
		}
	}

	/// <summary>
	/// The click handler is attached only after the base start-up has finished.
	/// </summary>
	protected override IEnumerator Start()
	{
		yield return base.Start();
		this.GarrisonsButtons.OnClick += this.OnClick;
	}

	/// <summary>
	/// Polls every member's anchor each frame, so any moved anchor marks the centre for
	/// recomputation.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		for (int i = 0; i < this.mergedLabels.Count; i++)
		{
			this.PositionDirty |= this.mergedLabels[i].RefreshAnchorPosition();
		}
	}

	/// <summary>
	/// Rebuilds the garrison list from the member fleets, which are cast to Garrison. The bar's
	/// Bind result decides whether the whole label is shown or hidden.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		this.garrisons.Clear();
		for (int i = 0; i < this.mergedLabels.Count; i++)
		{
			this.garrisons.Add((Garrison)this.mergedLabels[i].GalaxyFleet.Fleet);
		}
		this.GarrisonsButtons.AgeTransform.Visible = this.GarrisonsButtons.Bind(this.garrisons);
		if (this.GarrisonsButtons.AgeTransform.Visible)
		{
			base.Show();
			this.GarrisonsButtons.SetupTooltip(this.CenterTooltip);
		}
		else
		{
			base.Hide();
		}
	}

	protected override string GetBoundGameObjectName()
	{
		return base.GetType().ToString() + "_bound";
	}

	private bool RefreshLabelsAnchorPosition()
	{
		bool anchorPositionChanged = false;
		for (int i = 0; i < this.mergedLabels.Count; i++)
		{
			anchorPositionChanged |= this.mergedLabels[i].RefreshAnchorPosition();
		}
		return anchorPositionChanged;
	}

	/// <summary>
	/// Example: with 3 members, removing one leaves 2 and just marks both flags dirty. Removing
	/// another leaves 1, which triggers RemoveAllLabels to unmerge it, and the count reaching 0
	/// raises EmptyMergedLabel.
	/// </summary>
	private void RemoveLabel(int index)
	{
		FleetLabel label = this.mergedLabels[index];
		this.UnmergeLabel(label);
		this.mergedLabels.RemoveAt(index);
		if (this.mergedLabels.Count == 1)
		{
			this.RemoveAllLabels();
		}
		else if (this.mergedLabels.Count == 0)
		{
			if (this.EmptyMergedLabel != null)
			{
				this.EmptyMergedLabel(this);
			}
		}
		else
		{
			this.Dirty = true;
			this.PositionDirty = true;
		}
	}

	/// <summary>
	/// The label is shown again only if it is still bound to a fleet, and every handler added in
	/// AddLabel is detached.
	/// </summary>
	private void UnmergeLabel(FleetLabel label)
	{
		if (label.IsBound)
		{
			label.Show(true);
		}
		label.IsMerged = false;
		label.AnchorMoved -= this.FleetLabel_PositionAndSizeRefreshed;
		label.FleetUpdated -= this.FleetLabel_FleetRefreshed;
		label.LabelUnbound -= this.FleetLabel_Unbound;
		if (this.LabelUnmerged != null)
		{
			this.LabelUnmerged(label);
		}
	}

	/// <summary>
	/// Collects the galaxy garrisons whose fleet matches a clicked garrison and whose cursor target
	/// accepts selection. It then selects them together and switches to the garrison cursor with
	/// that list.
	/// </summary>
	private void OnClick(List<Garrison> garrisons)
	{
		List<GalaxyGarrison> selectedGarrisons = new List<GalaxyGarrison>();
		for (int i = 0; i < garrisons.Count; i++)
		{
			for (int j = 0; j < this.mergedLabels.Count; j++)
			{
				GalaxyFleet galaxyFleet = this.mergedLabels[j].GalaxyFleet;
				if (galaxyFleet.CursorTarget.ValidateSelection() && galaxyFleet.Fleet == garrisons[i])
				{
					selectedGarrisons.Add((GalaxyGarrison)galaxyFleet);
				}
			}
		}
		if (selectedGarrisons != null)
		{
			CursorTarget[] cursorTargets = new CursorTarget[selectedGarrisons.Count];
			for (int k = 0; k < selectedGarrisons.Count; k++)
			{
				cursorTargets[k] = selectedGarrisons[k].CursorTarget;
			}
			ICursorService service = Services.GetService<ICursorService>();
			Gui.AssertNotNull(service);
			service.SelectMultiple(cursorTargets);
			service.ChangeCursor(typeof(GalaxyGarrisonCursor), new object[]
			{
				selectedGarrisons
			});
		}
	}

	private void FleetLabel_PositionAndSizeRefreshed(BaseLabel label)
	{
		if (this.SubAnchorsMoved != null)
		{
			this.SubAnchorsMoved(this);
		}
		this.PositionDirty = true;
	}

	private void FleetLabel_FleetRefreshed(BaseLabel label)
	{
		this.Dirty = true;
	}

	private void FleetLabel_Unbound(BaseLabel label)
	{
		this.RemoveLabel(this.mergedLabels.IndexOf((FleetLabel)label));
	}

	public DualGarrisonsLabelButtons GarrisonsButtons;

	public AgeTooltip CenterTooltip;

	private bool isClearingAllLabels;

	private List<FleetLabel> mergedLabels = new List<FleetLabel>();

	private List<Garrison> garrisons = new List<Garrison>();
}
