using System.Collections.Generic;
using System.ComponentModel;

/// <summary>
/// A cursor target that holds galaxy garrisons (a docking slot, a garrison, a hangar).
/// </summary>
public interface IGalaxyGarrisonContainer
{
	event CollectionChangeEventHandler GalaxyGarrisonsCollectionChanged;

	Empire Empire { get; }

	IGalaxyGarrisonContainer LinkedContainer { get; }

	IEnumerable<GalaxyGarrison> GalaxyGarrisons { get; }
}
