/*
 * Service holding ship designs, looked up by entity GUID or by design name. It lists them as a
 * read-only collection or as visible constructibles, and raises an event when the repository
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IShipDesignRepositoryService : IService, IRepositoryService<ShipDesign>, IEnumerable<ShipDesign>, IEnumerable
{
	event EventHandler<ShipDesignRepositoryChangeEventArgs> ShipDesignRepositoryChange;

	bool TryGetValue(GameEntityGUID guid, out ShipDesign shipDesign);

	bool TryGetValue(StaticString designName, out ShipDesign shipDesign);

	ReadOnlyCollection<ShipDesign> GetValues();

	List<IConstructible> GetVisibleDesigns();

	void NotifyShipDesignUsageCountDecreased(ShipDesign shipDesign);
}
