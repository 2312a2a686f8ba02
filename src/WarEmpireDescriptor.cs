/*
 * Plain snapshot of an empire's war points and their per-source split, used when building war
 * sides, with a binary form for transport. Unpack reads fields in exactly the order Pack writes
 * them: index, points, source count, then name and value pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;


public class WarEmpireDescriptor
{
	public WarEmpireDescriptor(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
		this.WarPoints = 0f;
		this.WarPointsSources = new Dictionary<StaticString, float>();
	}

	/// <summary>
	/// Starts empty and copies the war empire's totals through Combine.
	/// </summary>
	public WarEmpireDescriptor(WarEmpire source) : this(source.EmpireIndex)
	{
		this.Combine(source);
	}

	public int EmpireIndex { get; set; }

	public float WarPoints { get; set; }

	public Dictionary<StaticString, float> WarPointsSources { get; set; }

	public static WarEmpireDescriptor Unpack(BinaryReader reader)
	{
		WarEmpireDescriptor warEmpireDescriptor = new WarEmpireDescriptor(reader.ReadInt32());
		warEmpireDescriptor.WarPoints = reader.ReadSingle();
		int warPointsSourceCount = reader.ReadInt32();
		for (int i = 0; i < warPointsSourceCount; i++)
		{
			warEmpireDescriptor.WarPointsSources[reader.ReadString()] = reader.ReadSingle();
		}
		return warEmpireDescriptor;
	}

	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.EmpireIndex);
		writer.Write(this.WarPoints);
		writer.Write(this.WarPointsSources.Count);
		foreach (KeyValuePair<StaticString, float> current in this.WarPointsSources)
		{
			writer.Write((string)current.Key);
			writer.Write(current.Value);
		}
	}

	public override string ToString()
	{
		return string.Format("{0}: Empire#{1} {2} WP", base.GetType(), this.EmpireIndex, this.WarPoints);
	}

	/// <summary>
	/// Adds the other side's points and source values. Sources missing here start at zero, so
	/// merging two empires sums matching keys.
	/// </summary>
	public void Combine(WarEmpire other)
	{
		this.WarPoints += other.WarPoints;
		foreach (KeyValuePair<StaticString, float> current in other.WarPointsSources)
		{
			if (!this.WarPointsSources.ContainsKey(current.Key))
			{
				this.WarPointsSources[current.Key] = 0f;
			}
			this.WarPointsSources[current.Key] += current.Value;
		}
	}
}
