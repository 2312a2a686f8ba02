/*
 * Cursor target for a hangar in the galaxy view, kept in step with its empire's docking slot at
 * the hangar's star system. Selection changes update a feedback component, loaded lazily from a
 * serialized selector object, and are forwarded to the docking slot. The slot pushes its own
 * changes back through OnDockingSlotSelectionChanged. Highlighting adds or removes the class mouse
 * key and drives the same feedback.
 */
using UnityEngine;

public class GalaxyHangarCursorTarget : GalaxyGarrisonCursorTarget
{
	public GalaxyHangar GalaxyHangar
	{
		get
		{
			return base.GalaxyGarrison as GalaxyHangar;
		}
	}

	public override IGalaxyGarrisonContainer LinkedContainer
	{
		get
		{
			// The slot is looked up on each access rather than cached.
			return this.GetDockingSlotCursorTarget();
		}
	}

	public void OnDockingSlotSelectionChanged(bool selected)
	{
		// The current Selected value is passed as the previous state and the slot's state as the
		// new one, so the feedback follows the slot.
		this.OnSelectionChanged(base.Selected, selected);
	}

	public override void Release()
	{
		if (this.highlightAndSelectionFeedback != null)
		{
			this.highlightAndSelectionFeedback.Release();
			this.highlightAndSelectionFeedback = null;
		}
		base.Release();
	}

	public override int CompareTo(object other)
	{
		// Hangar targets compare equal to each other and rank after any other object.
		if (other is GalaxyHangarCursorTarget)
		{
			return 0;
		}
		return 1;
	}

	protected override void Awake()
	{
		base.Awake();
		this.LoadIfNecessary();
	}

	protected override void OnSelectionChanged(bool previouslySelected, bool selected)
	{
		base.OnSelectionChanged(previouslySelected, selected);
		this.LoadIfNecessary();
		if (this.highlightAndSelectionFeedback)
		{
			this.highlightAndSelectionFeedback.Selected = selected;
		}
		DockingSlotCursorTarget dockingSlotCursorTarget = this.GetDockingSlotCursorTarget();
		// The slot is called only when its state differs, so the forwarding stops once both agree.
		if (dockingSlotCursorTarget != null && dockingSlotCursorTarget.Selected != selected)
		{
			dockingSlotCursorTarget.OnHangarSelectionChanged(selected);
		}
	}

	protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
	{
		base.OnHighlightChanged(previouslyHighlighted, highlighted);
		this.LoadIfNecessary();
		if (highlighted)
		{
			base.AddMouseKey(GalaxyHangarCursorTarget.ClassNameMouseKey);
		}
		else
		{
			base.RemoveMouseKeyAdded();
		}
		if (this.highlightAndSelectionFeedback)
		{
			this.highlightAndSelectionFeedback.Highlighted = highlighted;
		}
	}

	/// <summary>
	/// This runs once. loaded is set even when no feedback component is found, so later calls do
	/// not retry.
	/// </summary>
	private void LoadIfNecessary()
	{
		if (!this.loaded)
		{
			this.highlightAndSelectionFeedback = this.selectorGameObject.GetComponent<GalaxyHighlightAndSelectionFeedback>();
			this.loaded = true;
		}
	}

	private DockingSlotCursorTarget GetDockingSlotCursorTarget()
	{
		// The hangar's node is asserted to be a star system, and the slot is chosen by this
		// target's empire.
		GalaxyStarSystem galaxyStarSystem = GalaxyEntity.GetGalaxyEntity(this.GalaxyHangar.Hangar.GetGameNode()) as GalaxyStarSystem;
		View.AssertNotNull(galaxyStarSystem);
		return galaxyStarSystem.FleetDockingController.GetDockingSlotByEmpire(base.Empire, false, false);
	}

	[SerializeField]
	private GameObject selectorGameObject;

	private GalaxyHighlightAndSelectionFeedback highlightAndSelectionFeedback;

	private bool loaded;

	private static readonly Cyrotor.StaticString ClassNameMouseKey = new Cyrotor.StaticString("GalaxyHangarCursorTarget");
}
