/*
 * Service that registers and unregisters time bubbles and looks them up by node position, either
 * all of them or the one for an empire. It raises a collection-change event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public interface ITimeBubbleRepositoryService : IService
{
	event EventHandler<CollectionChangeEventArgs> TimeBubblesCollectionChange;

	void Register(TimeBubble timeBubble);

	void Unregister(TimeBubble timeBubble);

	TimeBubble GetValue(NodePosition position, Empire empire);

	IEnumerable<TimeBubble> GetTimeBubbles(NodePosition position);
}
