/*
 * Holds extra manpower amounts and manpower limits per strategy, both keyed by strategy name, and
 * moves them through two formats: the versioned element serializer and a compact binary layout.
 * Pack writes the amounts dictionary and then the limits dictionary, each as an Int32 count
 * followed by key/float pairs. Unpack reads them back in that same order, so the two methods must
 * change together.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
/// <summary>
/// Version 1 added the limits dictionary, and SerializeElements handles it only at version 1 or
/// later.
/// </summary>
[SerializationVersion(1)]
public class GroundBattleSpawnReportAdditionalManPower : ISerializable
{
	public Dictionary<StaticString, float> AdditionalManpowerByStrategies = new Dictionary<StaticString, float>();
	public Dictionary<StaticString, float> AdditionalManpowerLimitByStrategies = new Dictionary<StaticString, float>();
	public GroundBattleSpawnReportAdditionalManPower()
	{
	}
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		AdditionalManpowerByStrategies = serializer.SerializeElement<StaticString, float>("AdditionalManpowerByStrategies", AdditionalManpowerByStrategies);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Data from version 0 skips this element, which leaves the limits dictionary as the empty
		// one the field initializer created.
		if (versionNumber >= 1)
		{
			AdditionalManpowerLimitByStrategies = serializer.SerializeElement<StaticString, float>("AdditionalManpowerLimitByStrategies", AdditionalManpowerLimitByStrategies);
		}
	}
	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.AdditionalManpowerByStrategies.Count);
		foreach (KeyValuePair<StaticString, float> manpowerByStrategy in this.AdditionalManpowerByStrategies)
		{
			writer.Write(manpowerByStrategy.Key);
			writer.Write(manpowerByStrategy.Value);
		}
		writer.Write(this.AdditionalManpowerLimitByStrategies.Count);
		using (Dictionary<StaticString, float>.Enumerator enumerator = this.AdditionalManpowerLimitByStrategies.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<StaticString, float> manpowerLimitByStrategy = enumerator.Current;
				writer.Write(manpowerLimitByStrategy.Key);
				writer.Write(manpowerLimitByStrategy.Value);
			}
		}
	}
	public void Unpack(BinaryReader reader)
	{
		int entryCount = reader.ReadInt32();
		for (int i = 0; i < entryCount; i++)
		{
			StaticString key = reader.ReadString();
			float value = reader.ReadSingle();
			// Add throws on a key that is already present, so Unpack expects dictionaries that
			// don't already hold any of the packed keys.
			this.AdditionalManpowerByStrategies.Add(key, value);
		}
		entryCount = reader.ReadInt32();
		for (int j = 0; j < entryCount; j++)
		{
			StaticString key = reader.ReadString();
			float value = reader.ReadSingle();
			this.AdditionalManpowerLimitByStrategies.Add(key, value);
		}
	}
}
