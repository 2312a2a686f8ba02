/*
 * Carries modifiers per strategy for a ground battle spawn, each a float keyed by strategy name:
 * health and damage multipliers, minimum and maximum bombardment, and improvement and population
 * destruction. It also holds a base health multiplier and a base damage multiplier. The two base
 * values go through the serializer as attributes and the six dictionaries as elements. Pack and
 * Unpack share one fixed binary layout, built from the PackDictionary and UnpackDictionary
 * helpers: six dictionaries, then the two base floats. Any change to that order must be made in
 * both methods.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
public class GroundBattleSpawnReportAdditionalMultiplier : ISerializable
{
	public Dictionary<StaticString, float> HealthMultiplierByStrategies = new Dictionary<StaticString, float>();
	public Dictionary<StaticString, float> DamageMultiplierByStrategies = new Dictionary<StaticString, float>();
	public Dictionary<StaticString, float> MinimumBombardmentByStrategies = new Dictionary<StaticString, float>();
	public Dictionary<StaticString, float> MaximumBombardmentByStrategies = new Dictionary<StaticString, float>();
	public Dictionary<StaticString, float> ImprovementsDestructionByStrategies = new Dictionary<StaticString, float>();
	public Dictionary<StaticString, float> PopulationDestructionByStrategies = new Dictionary<StaticString, float>();
	/// <summary>
	/// Both base multipliers default to 1f until SerializeAttributes or Unpack overwrites them.
	/// </summary>
	public float BaseHealthMultiplier = 1f;
	public float BaseDamageMultiplier = 1f;
	public GroundBattleSpawnReportAdditionalMultiplier()
	{
	}
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.BaseHealthMultiplier = serializer.SerializeAttribute<float>("BaseHealthMultiplier", this.BaseHealthMultiplier);
		this.BaseDamageMultiplier = serializer.SerializeAttribute<float>("BaseDamageMultiplier", this.BaseDamageMultiplier);
	}
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.HealthMultiplierByStrategies = serializer.SerializeElement<StaticString, float>("HealthMultiplierByStrategies", this.HealthMultiplierByStrategies);
		this.DamageMultiplierByStrategies = serializer.SerializeElement<StaticString, float>("DamageMultiplierByStrategies", this.DamageMultiplierByStrategies);
		this.MinimumBombardmentByStrategies = serializer.SerializeElement<StaticString, float>("MinimumBombardmentByStrategies", this.MinimumBombardmentByStrategies);
		this.MaximumBombardmentByStrategies = serializer.SerializeElement<StaticString, float>("MaximumBombardmentByStrategies", this.MaximumBombardmentByStrategies);
		this.ImprovementsDestructionByStrategies = serializer.SerializeElement<StaticString, float>("ImprovementsDestructionByStrategies", this.ImprovementsDestructionByStrategies);
		this.PopulationDestructionByStrategies = serializer.SerializeElement<StaticString, float>("PopulationDestructionByStrategies", this.PopulationDestructionByStrategies);
	}
	/// <summary>
	/// With all six dictionaries empty, Pack writes six 4-byte zero counts and two 4-byte floats,
	/// 32 bytes in total.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
		this.PackDictionary(writer, this.HealthMultiplierByStrategies);
		this.PackDictionary(writer, this.DamageMultiplierByStrategies);
		this.PackDictionary(writer, this.MinimumBombardmentByStrategies);
		this.PackDictionary(writer, this.MaximumBombardmentByStrategies);
		this.PackDictionary(writer, this.ImprovementsDestructionByStrategies);
		this.PackDictionary(writer, this.PopulationDestructionByStrategies);
		writer.Write(this.BaseHealthMultiplier);
		writer.Write(this.BaseDamageMultiplier);
	}
	public void Unpack(BinaryReader reader)
	{
		this.UnpackDictionary(reader, ref this.HealthMultiplierByStrategies);
		this.UnpackDictionary(reader, ref this.DamageMultiplierByStrategies);
		this.UnpackDictionary(reader, ref this.MinimumBombardmentByStrategies);
		this.UnpackDictionary(reader, ref this.MaximumBombardmentByStrategies);
		this.UnpackDictionary(reader, ref this.ImprovementsDestructionByStrategies);
		this.UnpackDictionary(reader, ref this.PopulationDestructionByStrategies);
		// The base floats come last, after all six dictionaries, to match the order Pack writes.
		this.BaseHealthMultiplier = reader.ReadSingle();
		this.BaseDamageMultiplier = reader.ReadSingle();
	}
	/// <summary>
	/// Writes an Int32 entry count, then each key followed by its 4-byte float value, in the
	/// dictionary's enumeration order.
	/// </summary>
	private void PackDictionary(BinaryWriter writer, Dictionary<StaticString, float> dictionary)
	{
		writer.Write(dictionary.Count);
		foreach (KeyValuePair<StaticString, float> current in dictionary)
		{
			writer.Write(current.Key);
			writer.Write(current.Value);
		}
	}
	/// <summary>
	/// Reads the count that PackDictionary wrote and adds that many key/value pairs into the given
	/// dictionary. A count of zero adds nothing, and a key that is already present makes Add throw.
	/// </summary>
	private void UnpackDictionary(BinaryReader reader, ref Dictionary<StaticString, float> dictionary)
	{
		int entryCount = reader.ReadInt32();
		for (int i = 0; i < entryCount; i++)
		{
			StaticString key = reader.ReadString();
			float value = reader.ReadSingle();
			dictionary.Add(key, value);
		}
	}
}
