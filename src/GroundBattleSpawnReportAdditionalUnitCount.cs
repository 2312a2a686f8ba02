/*
 * Stores, for each strategy name, an array of extra unit counts indexed by troop type. It moves
 * this through the element serializer or through a binary layout: an Int32 strategy count, then
 * each key followed by GroundBattle.TroopTypeCount Int32 values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
public class GroundBattleSpawnReportAdditionalUnitCount : ISerializable
{
	public Dictionary<StaticString, int[]> AdditionalUnitsByStrategies = new Dictionary<StaticString, int[]>();
	public GroundBattleSpawnReportAdditionalUnitCount()
	{
	}
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.AdditionalUnitsByStrategies = serializer.SerializeElement<StaticString, int[]>("AdditionalUnitsByStrategies", this.AdditionalUnitsByStrategies);
	}
	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.AdditionalUnitsByStrategies.Count);
		foreach (KeyValuePair<StaticString, int[]> current in this.AdditionalUnitsByStrategies)
		{
			writer.Write(current.Key);
			// Pack writes exactly TroopTypeCount values per key, so each array needs at least that
			// many entries. With a count of 3, for example, each key costs its string plus 12
			// bytes.
			for (int i = 0; i < GroundBattle.TroopTypeCount; i++)
			{
				writer.Write(current.Value[i]);
			}
		}
	}
	public void Unpack(BinaryReader reader)
	{
		int strategyCount = reader.ReadInt32();
		for (int i = 0; i < strategyCount; i++)
		{
			StaticString key = reader.ReadString();
			// Unpack sizes each array to exactly TroopTypeCount, so the packing and unpacking
			// sides must agree on that count.
			int[] unitCountsByTroopType = new int[GroundBattle.TroopTypeCount];
			for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
			{
				unitCountsByTroopType[j] = reader.ReadInt32();
			}
			this.AdditionalUnitsByStrategies.Add(key, unitCountsByTroopType);
		}
	}
}
