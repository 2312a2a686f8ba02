/*
 * Service holding galaxy fleets, enumerable and as a read-only collection, that raises a
 * collection-change event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;

public interface IVisibleGalaxyFleetRepositoryService : IService, IRepositoryService<GalaxyFleet>, IEnumerable<GalaxyFleet>, IEnumerable
{
	event System.ComponentModel.CollectionChangeEventHandler GalaxyFleetCollectionChanged;

	ReadOnlyCollection<GalaxyFleet> GalaxyFleets { get; }
}
