/*
 * Keeps a registry of time bubbles and offers it to the game as ITimeBubbleRepositoryService. It
 * raises a collection change event on each real addition or removal. Lookups walk the whole list,
 * matching bubbles by the position of their node and, in GetValue, also by empire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

/// <summary>
/// The time bubbles of the game, found by the node they stand on.
/// </summary>
public class TimeBubbleRepository : GameAncillary, ITimeBubbleRepositoryService
{
	private readonly List<TimeBubble> timeBubbles = new List<TimeBubble>();

	public event EventHandler<CollectionChangeEventArgs> TimeBubblesCollectionChange;

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ITimeBubbleRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<ITimeBubbleRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public void Register(TimeBubble timeBubble)
	{
		// Null and already registered bubbles are ignored, and no event is raised for them.
		if (timeBubble == null || this.timeBubbles.Contains(timeBubble))
		{
			return;
		}
		this.timeBubbles.Add(timeBubble);
		if (this.TimeBubblesCollectionChange != null)
		{
			this.TimeBubblesCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, timeBubble));
		}
	}

	public void Unregister(TimeBubble timeBubble)
	{
		// The event fires only when the bubble was actually in the list.
		if (this.timeBubbles.Remove(timeBubble) && this.TimeBubblesCollectionChange != null)
		{
			this.TimeBubblesCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, timeBubble));
		}
	}

	public TimeBubble GetValue(NodePosition position, Empire empire)
	{
		foreach (TimeBubble timeBubble in this.GetTimeBubbles(position))
		{
			if (timeBubble.Empire == empire)
			{
				// The first match in registration order wins.
				return timeBubble;
			}
		}
		return null;
	}

	public IEnumerable<TimeBubble> GetTimeBubbles(NodePosition position)
	{
		// The list is read lazily as the caller enumerates, so registering or unregistering during
		// that enumeration makes List throw InvalidOperationException. Bubbles without a node
		// never match.
		foreach (TimeBubble timeBubble in this.timeBubbles)
		{
			if (timeBubble.GameNode != null && timeBubble.GameNode.NodePosition == position)
			{
				yield return timeBubble;
			}
		}
	}
}
