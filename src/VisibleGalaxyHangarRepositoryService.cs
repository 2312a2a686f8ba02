/*
 * Keeps the galaxy hangars on view in registration order, skipping nulls and repeats, and tells
 * subscribers of GalaxyHangarCollectionChanged of each real change with the action and the hangar.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

/// <summary>
/// The galaxy hangars the galaxy view shows: a hangar registers itself when it is shown and unregisters when hidden; its labels window lists them.
/// </summary>
public class VisibleGalaxyHangarRepositoryService : IVisibleGalaxyHangarRepositoryService
{
	private readonly List<GalaxyHangar> galaxyHangars = new List<GalaxyHangar>();

	public VisibleGalaxyHangarRepositoryService()
	{
		// The wrapper is made once over the live list, so GalaxyHangars reflects every later
		// Register and Unregister without copying.
		this.GalaxyHangars = this.galaxyHangars.AsReadOnly();
	}

	public event CollectionChangeEventHandler GalaxyHangarCollectionChanged;

	public ReadOnlyCollection<GalaxyHangar> GalaxyHangars { get; private set; }

	public void Register(GalaxyHangar galaxyHangar)
	{
		if (galaxyHangar != null && !this.galaxyHangars.Contains(galaxyHangar))
		{
			this.galaxyHangars.Add(galaxyHangar);
			this.OnGalaxyHangarCollectionChanged(CollectionChangeAction.Add, galaxyHangar);
		}
	}

	public void Unregister(GalaxyHangar galaxyHangar)
	{
		if (this.galaxyHangars.Remove(galaxyHangar))
		{
			this.OnGalaxyHangarCollectionChanged(CollectionChangeAction.Remove, galaxyHangar);
		}
	}

	/// <summary>
	/// Hands out the list's own enumerator, so registering or unregistering while enumerating makes
	/// it throw on its next step.
	/// </summary>
	public IEnumerator<GalaxyHangar> GetEnumerator()
	{
		return this.galaxyHangars.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.galaxyHangars.GetEnumerator();
	}

	private void OnGalaxyHangarCollectionChanged(CollectionChangeAction action, GalaxyHangar galaxyHangar)
	{
		// With no subscribers the change passes silently.
		if (this.GalaxyHangarCollectionChanged != null)
		{
			this.GalaxyHangarCollectionChanged(this, new CollectionChangeEventArgs(action, galaxyHangar));
		}
	}
}
