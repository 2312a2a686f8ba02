/*
 * Read side of the war repository. It enumerates every war instance, looks one up by GUID or by
 * two opposing empires through the Try pattern, and raises events when the war collection or a
 * force truce state changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IDiplomaticWarRepositoryService : IService, IEnumerable<WarInstance>
{
	event EventHandler<ForceTruceStateChangedEventArgs> OnForceTruceStateChanged;

	event CollectionChangeEventHandler OnWarCollectionChange;

	bool TryGetWarInstance(GameEntityGUID guid, out WarInstance warInstance);

	bool TryGetWarInstanceOpposingEmpires(Empire empire, Empire otherEmpire, out WarInstance warInstance);
}
