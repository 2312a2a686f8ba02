/*
 * Keeps one FleetLabel for each galaxy fleet the player can see and groups overlapping labels into
 * MergedFleetLabels. Once the game exists it attaches to the visible-fleet repository and turns
 * add, remove and other collection events into showing, hiding or repositioning labels. Each shown
 * label reports moves through AnchorMoved, which starts a merge attempt; merged groups report
 * their own moves through SubAnchorsMoved. Emptied groups are hidden, unbound and pushed onto a
 * pool for reuse.
 */
using Cyrotor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class FleetLabelsWindow : BaseGarrisonsLabelsWindow<FleetLabel>
{
	private Cyrotor.WeakReference<IVisibleGalaxyFleetRepositoryService> VisibleGalaxyFleetRepository
	{
		get
		{
			return this.privateVisibleGalaxyFleetRepository;
		}
		// Moves the collection-changed handler from the old repository target to the new one;
		// assigning null only detaches it.
		set
		{
			if (this.privateVisibleGalaxyFleetRepository != null && this.privateVisibleGalaxyFleetRepository.Target != null)
			{
				this.privateVisibleGalaxyFleetRepository.Target.GalaxyFleetCollectionChanged -= this.VisibleGalaxyFleetRepository_GalaxyFleetCollectionChanged;
			}
			this.privateVisibleGalaxyFleetRepository = value;
			if (this.privateVisibleGalaxyFleetRepository != null && this.privateVisibleGalaxyFleetRepository.Target != null)
			{
				this.privateVisibleGalaxyFleetRepository.Target.GalaxyFleetCollectionChanged += this.VisibleGalaxyFleetRepository_GalaxyFleetCollectionChanged;
			}
		}
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		// Waits until the repository service is available before attaching to it.
		yield return Gui.WaitForServiceThenAssignWeakRef<IVisibleGalaxyFleetRepositoryService>(delegate(Cyrotor.WeakReference<IVisibleGalaxyFleetRepositoryService> serviceWeakRef)
		{
			this.VisibleGalaxyFleetRepository = serviceWeakRef;
		});
		yield break;
	}

	protected override void OnGameReleasing()
	{
		// The labels go back to the pool, as HideLabel's do, without the handler ShowLabel added.
		for (int i = 0; i < this.labels.Count; i++)
		{
			this.labels[i].AnchorMoved -= this.FleetLabel_PositionAndSizeRefreshed;
		}
		this.HideAllLabels();
		this.VisibleGalaxyFleetRepository = null;
		base.Dirty = false;
		base.OnGameReleasing();
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		int i = 0;
		while (i < this.mergedFleetLabels.Count)
		{
			MergedFleetLabels mergedFleetLabels = this.mergedFleetLabels[i];
			// Groups whose position is marked dirty are re-laid out before any labels that have
			// left them are cleared.
			if (mergedFleetLabels.PositionDirty)
			{
				mergedFleetLabels.RefreshPositionAndSize();
				mergedFleetLabels.ClearDissociatedLabels();
			}
			// Shows any group that is neither visible nor already shown, for example one just
			// created.
			if (!mergedFleetLabels.Visible && !mergedFleetLabels.Shown)
			{
				mergedFleetLabels.Show();
			}
			i++;
		}
	}

	protected override void ShowAllLabels()
	{
		if (this.VisibleGalaxyFleetRepository != null && this.VisibleGalaxyFleetRepository.Target != null)
		{
			for (int i = 0; i < this.VisibleGalaxyFleetRepository.Target.GalaxyFleets.Count; i++)
			{
				// Only fleets at the Marked visibility layer or above get a label.
				if (this.VisibleGalaxyFleetRepository.Target.GalaxyFleets[i].Fleet.Visibility[Gui.PlayerEmpire as MajorEmpire] >= EntityVisibility.Layer.Marked)
				{
					this.ShowLabel(this.VisibleGalaxyFleetRepository.Target.GalaxyFleets[i]);
				}
			}
		}
	}

	protected override void OnLayerDescriptorChanged()
	{
		base.OnLayerDescriptorChanged();
		int i = 0;
		while (i < this.mergedFleetLabels.Count)
		{
			this.mergedFleetLabels[i].OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
			i++;
		}
	}

	protected override void RefreshAllLabelsPositionAndSize()
	{
		base.RefreshAllLabelsPositionAndSize();
		int i = 0;
		while (i < this.mergedFleetLabels.Count)
		{
			this.mergedFleetLabels[i].RefreshPositionAndSize();
			i++;
		}
	}

	private void ShowLabel(GalaxyFleet galaxyFleet)
	{
		// The base pool supplies the label, and this delegate binds it to the fleet.
		FleetLabel fleetLabel = base.ShowLabel((FleetLabel label) =>
		{
			label.Bind(this, galaxyFleet);
			return true;
		});
		fleetLabel.AnchorMoved += this.FleetLabel_PositionAndSizeRefreshed;
		// A newly shown label at once tries to join a group or form one.
		this.TryMerge(fleetLabel);
	}

	private void HideLabel(GalaxyFleet galaxyFleet)
	{
		FleetLabel fleetLabel = base.HideLabel((FleetLabel label) => label.GalaxyFleet == galaxyFleet);
		if (fleetLabel != null)
		{
			fleetLabel.AnchorMoved -= this.FleetLabel_PositionAndSizeRefreshed;
		}
	}

	private void VisibleGalaxyFleetRepository_GalaxyFleetCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		GalaxyFleet galaxyFleet = e.Element as GalaxyFleet;
		if (galaxyFleet == null)
		{
			// An event without a GalaxyFleet element rebuilds every label.
			this.ResetAllLabels();
		}
		else if (e.Action == CollectionChangeAction.Add)
		{
			// Added fleets below this visibility level for the player get no label.
			if ((int)galaxyFleet.Fleet.Visibility[Gui.PlayerEmpire as MajorEmpire] >= 2)
			{
				this.ShowLabel(galaxyFleet);
			}
		}
		else if (e.Action == CollectionChangeAction.Remove)
		{
			this.HideLabel(galaxyFleet);
		}
		else
		{
			// Any other action only repositions the label of that fleet.
			this.RefreshLabelPositionAndSize((FleetLabel label) => label.GalaxyFleet == galaxyFleet);
		}
		base.Dirty = true;
	}

	private MergedFleetLabels CreateMergedLabel()
	{
		MergedFleetLabels mergedFleetLabels = null;
		if (this.poolMergedFleetLabels.Count > 0)
		{
			mergedFleetLabels = this.poolMergedFleetLabels.Pop();
		}
		else
		{
			// The empty and unmerged handlers are attached only when a group is created; pooled
			// groups keep them, so reuse must not attach them again.
			mergedFleetLabels = base.AgeTransform.InstantiateChild<MergedFleetLabels>(this.MergedFleetLabelsPrefab, "Child");
			mergedFleetLabels.EmptyMergedLabel += this.MergedFleetLabel_LabelEmpty;
			mergedFleetLabels.LabelUnmerged += this.MergedFleetLabel_UnmergedLabel;
		}
		mergedFleetLabels.Bind(this);
		this.mergedFleetLabels.Add(mergedFleetLabels);
		return mergedFleetLabels;
	}

	/// <summary>
	/// Pulls into the group every free, mergeable label whose box overlaps the group's box.
	/// </summary>
	private void TryMerge(MergedFleetLabels label)
	{
		Rect rect = default(Rect);
		Rect rect2 = default(Rect);
		label.ComputeBoundingBox(ref rect);
		for (int i = 0; i < this.labels.Count; i++)
		{
			FleetLabel fleetLabel = this.labels[i];
			if (fleetLabel.IsMergeable && !fleetLabel.IsMerged)
			{
				fleetLabel.ComputeBoundingBox(ref rect2);
				if (rect.Overlaps(rect2))
				{
					label.AddLabel(fleetLabel);
				}
			}
		}
	}

	/// <summary>
	/// An existing group is tried first and the first one that overlaps takes the label. Otherwise
	/// the first free, mergeable label that overlaps forms a new group with it; at most one group
	/// is made per call.
	/// </summary>
	private void TryMerge(FleetLabel label)
	{
		if (label.IsMergeable && !label.IsMerged)
		{
			Rect rect = default(Rect);
			Rect rect2 = default(Rect);
			label.ComputeBoundingBox(ref rect);
			int i = 0;
			while (i < this.mergedFleetLabels.Count)
			{
				MergedFleetLabels mergedFleetLabels = this.mergedFleetLabels[i];
				mergedFleetLabels.ComputeBoundingBox(ref rect2);
				if (rect.Overlaps(rect2))
				{
					mergedFleetLabels.AddLabel(label);
					return;
				}
				i++;
			}
			for (int j = 0; j < this.labels.Count; j++)
			{
				FleetLabel fleetLabel = this.labels[j];
				if (label != fleetLabel && fleetLabel.IsMergeable && !fleetLabel.IsMerged)
				{
					fleetLabel.ComputeBoundingBox(ref rect2);
					if (rect.Overlaps(rect2))
					{
						MergedFleetLabels mergedFleetLabels2 = this.CreateMergedLabel();
						mergedFleetLabels2.AddLabel(label);
						mergedFleetLabels2.AddLabel(fleetLabel);
						// A new group receives the current layer descriptor, as groups already in
						// place do through OnLayerDescriptorChanged.
						mergedFleetLabels2.OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
						mergedFleetLabels2.SubAnchorsMoved += this.MergedFleetLabel_PositionAndSizeRefreshed;
						break;
					}
				}
			}
		}
	}

	private void FleetLabel_PositionAndSizeRefreshed(BaseLabel label)
	{
		FleetLabel fleetLabel = label as FleetLabel;
		// Labels already in a group do not start a merge of their own.
		if (fleetLabel != null && !fleetLabel.IsMerged)
		{
			this.TryMerge(fleetLabel);
		}
	}

	private void MergedFleetLabel_PositionAndSizeRefreshed(BaseLabel label)
	{
		MergedFleetLabels mergedFleetLabels = label as MergedFleetLabels;
		if (mergedFleetLabels != null)
		{
			this.TryMerge(mergedFleetLabels);
		}
	}

	private void MergedFleetLabel_UnmergedLabel(FleetLabel label)
	{
		// Only a label that is still bound gets the current layer descriptor back after leaving a
		// group.
		if (label.IsBound)
		{
			label.OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
		}
	}

	private void MergedFleetLabel_LabelEmpty(MergedFleetLabels label)
	{
		// Remove returns false if this group has already been pooled, so it is not pushed twice.
		if (this.mergedFleetLabels.Remove(label))
		{
			label.Hide(true);
			// SubAnchorsMoved is attached when a group is formed, so it is detached before
			// pooling.
			label.SubAnchorsMoved -= this.MergedFleetLabel_PositionAndSizeRefreshed;
			label.Unbind();
			this.poolMergedFleetLabels.Push(label);
		}
		else
		{
			Gui.LogWarning("A MergedFleetLabels had been hidden several time apparently. Something went wrong...");
		}
	}

	public Transform MergedFleetLabelsPrefab;

	private Cyrotor.WeakReference<IVisibleGalaxyFleetRepositoryService> privateVisibleGalaxyFleetRepository;

	private List<MergedFleetLabels> mergedFleetLabels = new List<MergedFleetLabels>();

	private Stack<MergedFleetLabels> poolMergedFleetLabels = new Stack<MergedFleetLabels>();
}
