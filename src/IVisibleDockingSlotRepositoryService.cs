/*
 * Service holding docking slot cursor targets as a read-only collection and finding the one
 * holding a given fleet or hangar. It takes position-change notices and raises a collection-change
 * event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;

public interface IVisibleDockingSlotRepositoryService : IService, IRepositoryService<DockingSlotCursorTarget>, IEnumerable<DockingSlotCursorTarget>, IEnumerable
{
	event System.ComponentModel.CollectionChangeEventHandler DockingSlotCollectionChanged;

	ReadOnlyCollection<DockingSlotCursorTarget> DockingSlots { get; }

	void NotifyPositionChanged(DockingSlotCursorTarget instance);

	DockingSlotCursorTarget GetDockingSlotWithFleet(Fleet fleet);

	DockingSlotCursorTarget GetDockingSlotWithHangar(Hangar hangar);
}
