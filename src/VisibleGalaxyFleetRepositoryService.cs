/*
 * Tracks the galaxy fleets currently on view in one list with no nulls or duplicates, and raises
 * GalaxyFleetCollectionChanged only after an actual add or removal. Readers share a read-only view
 * of that same list, so they see later changes as they happen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

/// <summary>
/// The galaxy fleets the galaxy view shows: a fleet registers itself when it is shown and unregisters when hidden; its labels window lists them.
/// </summary>
public class VisibleGalaxyFleetRepositoryService : IVisibleGalaxyFleetRepositoryService
{
	private readonly List<GalaxyFleet> galaxyFleets = new List<GalaxyFleet>();

	public VisibleGalaxyFleetRepositoryService()
	{
		this.GalaxyFleets = this.galaxyFleets.AsReadOnly();
	}

	public event CollectionChangeEventHandler GalaxyFleetCollectionChanged;

	public ReadOnlyCollection<GalaxyFleet> GalaxyFleets { get; private set; }

	public void Register(GalaxyFleet galaxyFleet)
	{
		// Contains is a linear search, so a registration costs time in proportion to the fleets
		// already held.
		if (galaxyFleet != null && !this.galaxyFleets.Contains(galaxyFleet))
		{
			this.galaxyFleets.Add(galaxyFleet);
			this.OnGalaxyFleetCollectionChanged(CollectionChangeAction.Add, galaxyFleet);
		}
	}

	public void Unregister(GalaxyFleet galaxyFleet)
	{
		// Remove gives false for a fleet not held, so unknown fleets raise no event.
		if (this.galaxyFleets.Remove(galaxyFleet))
		{
			this.OnGalaxyFleetCollectionChanged(CollectionChangeAction.Remove, galaxyFleet);
		}
	}

	public IEnumerator<GalaxyFleet> GetEnumerator()
	{
		return this.galaxyFleets.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.galaxyFleets.GetEnumerator();
	}

	private void OnGalaxyFleetCollectionChanged(CollectionChangeAction action, GalaxyFleet galaxyFleet)
	{
		if (this.GalaxyFleetCollectionChanged != null)
		{
			this.GalaxyFleetCollectionChanged(this, new CollectionChangeEventArgs(action, galaxyFleet));
		}
	}
}
