/*
 * Keeps an ordered list of constructions and raises CollectionChanged after each change. Enqueue
 * appends, Insert places one at a clamped position, Dequeue and Remove take one out, and Clear
 * empties the list. Peek and the lookups only read and raise nothing. PendingConstructions exposes
 * the same list read-only. Only the list is saved, as elements; no attributes are written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor.Serialization;

/// <summary>
/// The constructions waiting for a context, first in first out; listeners hear every change.
/// </summary>
public class ConstructionQueue : ISerializable
{
	private readonly List<Construction> pendingConstructions = new List<Construction>();

	/// <summary>
	/// Created on first read and then kept; it wraps pendingConstructions, so it shows later
	/// changes without being rebuilt.
	/// </summary>
	private ReadOnlyCollection<Construction> readOnlyPendingConstructions;

	public event CollectionChangeEventHandler CollectionChanged;

	public ReadOnlyCollection<Construction> PendingConstructions
	{
		get
		{
			if (this.readOnlyPendingConstructions == null)
			{
				this.readOnlyPendingConstructions = this.pendingConstructions.AsReadOnly();
			}
			return this.readOnlyPendingConstructions;
		}
	}

	public int Count
	{
		get
		{
			return this.pendingConstructions.Count;
		}
	}

	public void Enqueue(Construction construction)
	{
		this.pendingConstructions.Add(construction);
		this.OnCollectionChanged(CollectionChangeAction.Add, construction);
	}

	public void Insert(int index, Construction construction)
	{
		// The index is clamped into 0..Count, so no index throws: with three entries, 10 inserts
		// at 3 (the end) and -2 inserts at 0.
		this.pendingConstructions.Insert(Math.Max(0, Math.Min(index, this.pendingConstructions.Count)), construction);
		this.OnCollectionChanged(CollectionChangeAction.Add, construction);
	}

	public Construction Peek()
	{
		// An empty queue gives null here and in Dequeue instead of throwing, and no event is
		// raised.
		return (this.pendingConstructions.Count > 0) ? this.pendingConstructions[0] : null;
	}

	public Construction Dequeue()
	{
		if (this.pendingConstructions.Count == 0)
		{
			return null;
		}
		Construction construction = this.pendingConstructions[0];
		this.pendingConstructions.RemoveAt(0);
		this.OnCollectionChanged(CollectionChangeAction.Remove, construction);
		return construction;
	}

	public bool Remove(Construction construction)
	{
		// Only the first equal entry is removed; listeners hear nothing when none was found.
		if (!this.pendingConstructions.Remove(construction))
		{
			return false;
		}
		this.OnCollectionChanged(CollectionChangeAction.Remove, construction);
		return true;
	}

	public bool Contains(Construction construction)
	{
		return this.pendingConstructions.Contains(construction);
	}

	public bool Exists(Predicate<Construction> match)
	{
		return this.pendingConstructions.Exists(match);
	}

	public Construction Get(Predicate<Construction> match)
	{
		return this.pendingConstructions.Find(match);
	}

	/// <summary>
	/// The pending construction of the element, if any.
	/// </summary>
	public Construction Get(ConstructibleElement constructibleElement)
	{
		return this.pendingConstructions.Find(construction => construction.ConstructibleElement == constructibleElement);
	}

	public void Clear()
	{
		this.pendingConstructions.Clear();
		// Raised even when the list was already empty; Refresh carries no element because the
		// whole collection changed.
		this.OnCollectionChanged(CollectionChangeAction.Refresh, null);
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	// The constructions find their element and context again with their OnLoadGame.
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		serializer.SerializeElement<Construction>("PendingConstructions", this.pendingConstructions, "Construction");
	}

	private void OnCollectionChanged(CollectionChangeAction action, Construction construction)
	{
		if (this.CollectionChanged != null)
		{
			this.CollectionChanged(this, new CollectionChangeEventArgs(action, construction));
		}
	}
}
