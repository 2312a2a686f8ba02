/*
 * Service holding galaxy hangars, enumerable and as a read-only collection, that raises a
 * collection-change event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor.Unity.Framework;

public interface IVisibleGalaxyHangarRepositoryService : IService, IRepositoryService<GalaxyHangar>, IEnumerable<GalaxyHangar>, IEnumerable
{
	event System.ComponentModel.CollectionChangeEventHandler GalaxyHangarCollectionChanged;

	ReadOnlyCollection<GalaxyHangar> GalaxyHangars { get; }
}
