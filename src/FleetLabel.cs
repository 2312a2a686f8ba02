/*
 * Shows one galaxy fleet as a label held on a pole, with a lozenge button, tooltip and privateer
 * and camouflage icons. Bind stores the GalaxyFleet first, because the Fleet property and the
 * event subscriptions go through it; Unbind removes those subscriptions. Fleet events mark the
 * label dirty while it is shown and raise FleetUpdated. Each update checks whether the fleet has
 * moved and raises AnchorMoved, which the owning window uses for merging.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using System;
using System.ComponentModel;
using UnityEngine;

public class FleetLabel : BaseLabelWithPole
{
	public GalaxyFleet GalaxyFleet { get; private set; }

	/// <summary>
	/// Null whenever no GalaxyFleet is bound.
	/// </summary>
	private Fleet Fleet
	{
		get
		{
			return (!(this.GalaxyFleet != null)) ? null : this.GalaxyFleet.Fleet;
		}
	}

	/// <summary>
	/// Automated fleets are never merged with other labels.
	/// </summary>
	public bool IsMergeable
	{
		get
		{
			return this.Fleet != null && !this.Fleet.IsAutomated;
		}
	}

	public bool IsMerged { get; set; }

	public event Action<FleetLabel> FleetUpdated;

	public event Action<FleetLabel> AnchorMoved;

	public void Bind(FleetLabelsWindow client, GalaxyFleet galaxyFleet)
	{
		this.GalaxyFleet = galaxyFleet;
		this.GalaxyFleet.OnUsedPortal += this.GalaxyFleet_OnUsedPortal;
		base.Bind(client, galaxyFleet.transform);
		this.Fleet.CompositionChanged += this.Fleet_CompositionChanged;
		this.Fleet.AssignedHeroChanged += this.Fleet_AssignedHeroChanged;
		this.Fleet.EmpireChanged += this.Fleet_EmpireChanged;
		this.Fleet.FleetActionStatusChanged += this.Fleet_HonorActionStatusChanged;
		if (this.Fleet.EffectZone != null)
		{
			this.effectZone = this.Fleet.EffectZone;
			this.effectZone.EffectsCollectionChanged += this.EffectZone_EffectsCollectionChanged;
		}
		// Automated fleets keep the lozenge and pole hidden, and their click is refused by
		// OnClickCb.
		this.FleetLozenge.Bind(this.Fleet, true);
		bool isAutomated = this.Fleet.IsAutomated;
		this.FleetLozenge.AgeTransform.Visible = !isAutomated;
		base.LabelPole.Visible = !isAutomated;
		// Marks the label dirty so the next refresh pulls the newly bound fleet's data.
		base.Dirty = true;
	}

	public override void Unbind()
	{
		if (this.Fleet != null)
		{
			this.Fleet.CompositionChanged -= this.Fleet_CompositionChanged;
			this.Fleet.AssignedHeroChanged -= this.Fleet_AssignedHeroChanged;
			this.Fleet.EmpireChanged -= this.Fleet_EmpireChanged;
			this.Fleet.FleetActionStatusChanged -= this.Fleet_HonorActionStatusChanged;
			this.Fleet.FleetActionStatusChanged -= this.Fleet_HonorActionStatusChanged;
		}
		if (this.effectZone != null)
		{
			this.effectZone.EffectsCollectionChanged -= this.EffectZone_EffectsCollectionChanged;
			this.effectZone = null;
		}
		if (this.GalaxyFleet != null)
		{
			this.GalaxyFleet.OnUsedPortal -= this.GalaxyFleet_OnUsedPortal;
		}
		this.GalaxyFleet = null;
		this.CenterTooltip.ReleaseData();
		this.FleetLozenge.Unbind();
		base.Dirty = false;
		base.Unbind();
	}

	/// <summary>
	/// Position comes from the label's transform but the size from the lozenge alone; the window
	/// overlaps these rectangles to decide merges.
	/// </summary>
	public void ComputeBoundingBox(ref Rect rect)
	{
		rect.Set(base.AgeTransform.X, base.AgeTransform.Y, this.FleetLozenge.AgeTransform.Width, this.FleetLozenge.AgeTransform.Height);
	}

	public bool RefreshAnchorPosition()
	{
		// Compares the world position with the one last seen. The stored value starts at zero, so
		// a fleet first seen exactly at the origin counts as not moved.
		if (this.previousFleetPosition != this.GalaxyFleet.transform.position)
		{
			this.previousFleetPosition = this.GalaxyFleet.transform.position;
			base.RefreshPositionAndSize();
			if (this.AnchorMoved != null)
			{
				this.AnchorMoved(this);
			}
			// True only on the call that sees a move, after the label has been repositioned and
			// AnchorMoved raised.
			return true;
		}
		return false;
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.FleetLozenge.Refresh();
		this.FleetLozenge.SetupTooltip(this.CenterTooltip);
		// Reads the fleet through GalaxyFleet, so Refresh needs a bound label.
		this.FleetLozenge.AgeTransform.Enable = !this.GalaxyFleet.Fleet.IsAutomated;
		// Both icons show only for the player's own fleets.
		this.RefreshPrivateersGroup(this.Fleet.IsPrivateering && this.Fleet.Empire == Gui.PlayerEmpire);
		this.RefreshCamouflageIcon(this.Fleet.IsCamouflaged && this.Fleet.Empire == Gui.PlayerEmpire);
	}

	protected void RefreshPrivateersGroup(bool isPrivateers)
	{
		if (this.PrivateersIconGroup != null && this.PrivateersIcon != null)
		{
			this.PrivateersIconGroup.Visible = isPrivateers;
			if (this.PrivateersIconGroup.Visible)
			{
				this.PrivateersIcon.TintColor = Gui.GetPaletteColor("CustomPirateEmpire");
			}
		}
	}

	protected void RefreshCamouflageIcon(bool isCamouflaged)
	{
		if (this.CamouflageIcon != null)
		{
			this.CamouflageIcon.Visible = isCamouflaged;
		}
	}

	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		// Hidden, hiding or fully transparent labels skip the move check.
		if (base.Visible && !base.Hiding && base.AgeTransform.Alpha > 0f)
		{
			this.RefreshAnchorPosition();
		}
	}

	protected override string GetBoundGameObjectName()
	{
		// Produces "<type>_<fleet name>_<GUID>", so a fleet must be bound.
		return string.Format(base.GetType().ToString() + "_{0}_{1}", this.Fleet.Name, this.Fleet.GUID);
	}

	protected void RefreshFleetAdditionalDataItem(AgeTransform item, GuiWrapper data, int index)
	{
		FleetAdditionalDataItem additionalDataItem = item.GetComponent<FleetAdditionalDataItem>();
		if (additionalDataItem != null)
		{
			additionalDataItem.Refresh(data);
		}
	}

	protected virtual void OnClickCb(GameObject obj = null)
	{
		// OnClickCb selects the fleet's cursor target, then switches to the garrison cursor with
		// this GalaxyFleet as its argument.
		Gui.Assert(!this.GalaxyFleet.Fleet.IsAutomated, "Cannot select Automated fleets", new object[0]);
		ICursorService service = Services.GetService<ICursorService>();
		Gui.AssertNotNull(service);
		service.Select(this.GalaxyFleet.CursorTarget);
		service.ChangeCursor(typeof(GalaxyGarrisonCursor), new object[]
		{
			this.GalaxyFleet
		});
	}

	protected void Fleet_AssignedHeroChanged(object sender, EventArgs e)
	{
		// Hidden labels are not marked dirty, but FleetUpdated is raised in either case; the other
		// fleet and effect handlers below follow the same pattern.
		if (base.Shown)
		{
			base.Dirty = true;
		}
		if (this.FleetUpdated != null)
		{
			this.FleetUpdated(this);
		}
	}

	protected void Fleet_CompositionChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
		if (this.FleetUpdated != null)
		{
			this.FleetUpdated(this);
		}
	}

	protected void Fleet_EmpireChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
		if (this.FleetUpdated != null)
		{
			this.FleetUpdated(this);
		}
	}

	protected void Fleet_HonorActionStatusChanged(object sender, EventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
		if (this.FleetUpdated != null)
		{
			this.FleetUpdated(this);
		}
	}

	private void GalaxyFleet_OnUsedPortal(object sender, EventArgs e)
	{
		// A portal jump moves the fleet, so position and size are recomputed at once.
		base.RefreshPositionAndSize();
	}

	protected void EffectZone_EffectsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.Shown)
		{
			base.Dirty = true;
		}
		if (this.FleetUpdated != null)
		{
			this.FleetUpdated(this);
		}
	}

	public GarrisonsLabelButton FleetLozenge;

	public AgeTooltip CenterTooltip;

	public AgeTransform PrivateersIconGroup;

	public AgePrimitiveImage PrivateersIcon;

	public AgePrimitiveImage CamouflageIcon;

	private EffectZone effectZone;

	private Vector3 previousFleetPosition = Vector3.zero;
}
