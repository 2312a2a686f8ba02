using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

/// <summary>
/// The docking slots the galaxy view shows: a slot registers itself when it becomes visible and
/// unregisters when hidden; the fleets and the end turn window find a fleet's or a hangar's slot here.
/// </summary>
public class VisibleDockingSlotRepositoryService : IVisibleDockingSlotRepositoryService
{
	private readonly List<DockingSlotCursorTarget> dockingSlots = new List<DockingSlotCursorTarget>();

	public VisibleDockingSlotRepositoryService()
	{
		this.DockingSlots = this.dockingSlots.AsReadOnly();
	}

	public event CollectionChangeEventHandler DockingSlotCollectionChanged;

	public ReadOnlyCollection<DockingSlotCursorTarget> DockingSlots { get; private set; }

	public void Register(DockingSlotCursorTarget dockingSlot)
	{
		if (dockingSlot != null && !this.dockingSlots.Contains(dockingSlot))
		{
			this.dockingSlots.Add(dockingSlot);
			this.OnDockingSlotCollectionChanged(CollectionChangeAction.Add, dockingSlot);
		}
	}

	public void Unregister(DockingSlotCursorTarget dockingSlot)
	{
		if (this.dockingSlots.Remove(dockingSlot))
		{
			this.OnDockingSlotCollectionChanged(CollectionChangeAction.Remove, dockingSlot);
		}
	}

	// The slots are looked up by what they hold, not by where they stand.
	public void NotifyPositionChanged(DockingSlotCursorTarget instance)
	{
	}

	public DockingSlotCursorTarget GetDockingSlotWithFleet(Fleet fleet)
	{
		foreach (DockingSlotCursorTarget dockingSlot in this.dockingSlots)
		{
			foreach (GalaxyFleet galaxyFleet in dockingSlot.GalaxyFleets)
			{
				if (galaxyFleet != null && galaxyFleet.Garrison == fleet)
				{
					return dockingSlot;
				}
			}
		}
		return null;
	}

	public DockingSlotCursorTarget GetDockingSlotWithHangar(Hangar hangar)
	{
		foreach (DockingSlotCursorTarget dockingSlot in this.dockingSlots)
		{
			if (dockingSlot.GalaxyHangar != null && dockingSlot.GalaxyHangar.Garrison == hangar)
			{
				return dockingSlot;
			}
		}
		return null;
	}

	public IEnumerator<DockingSlotCursorTarget> GetEnumerator()
	{
		return this.dockingSlots.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.dockingSlots.GetEnumerator();
	}

	private void OnDockingSlotCollectionChanged(CollectionChangeAction action, DockingSlotCursorTarget dockingSlot)
	{
		if (this.DockingSlotCollectionChanged != null)
		{
			this.DockingSlotCollectionChanged(this, new CollectionChangeEventArgs(action, dockingSlot));
		}
	}
}
