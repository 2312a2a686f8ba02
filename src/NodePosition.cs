/*
 * A node index kept in a short, where any negative value counts as invalid and Invalid holds -1.
 * Equality, hashing, text and the two-byte binary form all use only that index, so two positions
 * with the same index are interchangeable.
 */
using System;
using System.IO;

public struct NodePosition : IEquatable<NodePosition>
{
	public static readonly NodePosition Invalid = new NodePosition((short)-1);

	public short NodeIndex;

	public NodePosition(short nodeIndex)
	{
		this.NodeIndex = nodeIndex;
	}

	public NodePosition(int nodeIndex)
	{
		// The cast keeps only the low 16 bits; for example, 32768 becomes -32768, which then reads
		// as invalid.
		this.NodeIndex = (short)nodeIndex;
	}

	public bool IsValid
	{
		get
		{
			return this.NodeIndex >= 0;
		}
	}

	public static void Serialize(BinaryWriter writer, NodePosition nodePosition)
	{
		writer.Write(nodePosition.NodeIndex);
	}

	public static NodePosition Deserialize(BinaryReader reader)
	{
		return new NodePosition(reader.ReadInt16());
	}

	public static explicit operator int(NodePosition nodePosition)
	{
		return nodePosition.NodeIndex;
	}

	public static explicit operator NodePosition(int nodeIndex)
	{
		return new NodePosition(nodeIndex);
	}

	public static bool operator ==(NodePosition left, NodePosition right)
	{
		return left.NodeIndex == right.NodeIndex;
	}

	public static bool operator !=(NodePosition left, NodePosition right)
	{
		return left.NodeIndex != right.NodeIndex;
	}

	public bool Equals(NodePosition other)
	{
		return this.NodeIndex == other.NodeIndex;
	}

	public override bool Equals(object obj)
	{
		return obj is NodePosition && this.Equals((NodePosition)obj);
	}

	public override int GetHashCode()
	{
		return this.NodeIndex;
	}

	public override string ToString()
	{
		return this.NodeIndex.ToString();
	}
}
