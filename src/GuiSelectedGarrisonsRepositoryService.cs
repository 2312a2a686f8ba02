/*
 * Keeps a list of selected garrisons with no duplicates and raises GarrisonCollectionChanged after
 * each actual add or remove. Callers read the list through a read-only view or by enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

/// <summary>
/// The garrisons selected on the fleets screen, read by the galaxy's garrison cursor to move them.
/// </summary>
public class GuiSelectedGarrisonsRepositoryService : IGuiSelectedGarrisonsRepositoryService
{
	private readonly List<Garrison> garrisons = new List<Garrison>();

	public GuiSelectedGarrisonsRepositoryService()
	{
		// The view wraps the same list, so it reflects later Register and Unregister calls without
		// being rebuilt.
		this.Garrisons = this.garrisons.AsReadOnly();
	}

	public event CollectionChangeEventHandler GarrisonCollectionChanged;

	public ReadOnlyCollection<Garrison> Garrisons { get; private set; }

	public void Register(Garrison garrison)
	{
		// A null garrison or one already registered is ignored and raises no event.
		if (garrison != null && !this.garrisons.Contains(garrison))
		{
			this.garrisons.Add(garrison);
			this.OnGarrisonCollectionChanged(CollectionChangeAction.Add, garrison);
		}
	}

	public void Unregister(Garrison garrison)
	{
		// Remove returns false for a garrison that is not in the list, so no event fires in that
		// case.
		if (this.garrisons.Remove(garrison))
		{
			this.OnGarrisonCollectionChanged(CollectionChangeAction.Remove, garrison);
		}
	}

	public IEnumerator<Garrison> GetEnumerator()
	{
		return this.garrisons.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.garrisons.GetEnumerator();
	}

	private void OnGarrisonCollectionChanged(CollectionChangeAction action, Garrison garrison)
	{
		if (this.GarrisonCollectionChanged != null)
		{
			this.GarrisonCollectionChanged(this, new CollectionChangeEventArgs(action, garrison));
		}
	}
}
