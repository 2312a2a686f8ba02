/*
 * Stores float values and named child snapshots in two dictionaries; the serializer saves both
 * along with the name.
 */
using System.Collections.Generic;
using Cyrotor.Serialization;

/// <summary>
/// A named tree of recorded figures: each node holds values by name and child snapshots by name
/// (a turn holds empires and systems, which hold their figures).
/// </summary>
public class Snapshot : ISerializable
{
	public Snapshot()
	{
		this.values = new Dictionary<string, float>();
		this.children = new Dictionary<string, Snapshot>();
	}

	public Snapshot(string name) : this()
	{
		this.Name = name;
	}

	public string Name { get; private set; }

	public Snapshot GetOrCreateSnapshot(string name)
	{
		Snapshot snapshot;
		// The child is created on first request, so repeated calls with the same name return the
		// same node.
		if (!this.children.TryGetValue(name, out snapshot))
		{
			snapshot = new Snapshot(name);
			this.children.Add(name, snapshot);
		}
		return snapshot;
	}

	public bool TryGetSnapshot(string name, out Snapshot snapshot)
	{
		return this.children.TryGetValue(name, out snapshot);
	}

	public void Write(string name, float value)
	{
		// Overwrites any earlier value stored under the same name.
		this.values[name] = value;
	}

	public bool TryRead(string name, out float value)
	{
		return this.values.TryGetValue(name, out value);
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Name = serializer.SerializeAttribute<string>("Name", this.Name);
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.values = serializer.SerializeElement<string, float>("Values", this.values);
		this.children = serializer.SerializeElement<string, Snapshot>("Children", this.children);
	}

	/// <summary>
	/// Values and children are merged into this node, not replaced: a key present here but absent
	/// in other is kept, and each child is copied deeply rather than shared.
	/// </summary>
	protected void CopyFrom(Snapshot other)
	{
		this.Name = other.Name;
		foreach (KeyValuePair<string, float> value in other.values)
		{
			this.values[value.Key] = value.Value;
		}
		foreach (KeyValuePair<string, Snapshot> child in other.children)
		{
			Snapshot copy = new Snapshot();
			copy.CopyFrom(child.Value);
			this.children[child.Key] = copy;
		}
	}

	private Dictionary<string, float> values;

	private Dictionary<string, Snapshot> children;
}
