/*
 * A Garrison repository service that is also enumerable. It exposes its contents as a
 * ReadOnlyCollection and signals changes through GarrisonCollectionChanged.
 */
using Cyrotor.Unity.Framework;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

public interface IGuiSelectedGarrisonsRepositoryService : IService, IRepositoryService<Garrison>, IEnumerable<Garrison>, IEnumerable
{
    event CollectionChangeEventHandler GarrisonCollectionChanged;

    ReadOnlyCollection<Garrison> Garrisons
    {
        get;
    }
}
