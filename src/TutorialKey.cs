/*
 * Represents a tag name with a required occurrence count, optionally inverted, for testing
 * tutorial conditions against a list of context tags. ToTutorialKeyArray turns raw tags into
 * counted keys. CompareKeys checks one key set against another, and Contains tests a single key
 * against raw tags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

public class TutorialKey : ISerializable
{
	public TutorialKey(StaticString name, int count)
	{
		this.Name = name;
		this.Count = count;
	}

	public TutorialKey()
	{
		// Count defaults to 1 to match its DefaultValue attribute.
		this.Count = 1;
	}

	[XmlIgnore]
	public StaticString Name
	{
		get
		{
			return this.XmlSerializableName;
		}
		set
		{
			this.XmlSerializableName = value;
		}
	}

	[XmlText]
	public string XmlSerializableName { get; private set; }

	[DefaultValue(1)]
	[XmlAttribute("Count")]
	public int Count { get; private set; }

	[XmlAttribute("Inverted")]
	[DefaultValue(false)]
	public bool Inverted { get; private set; }

	public static bool CompareKeys(TutorialKey[] bigger, TutorialKey[] smaller)
	{
		// Every key in smaller needs a same-named key in bigger with at least its Count. Inverted
		// is not considered, and an empty smaller returns true.
		for (int i = 0; i < smaller.Length; i++)
		{
			TutorialKey requiredKey = smaller[i];
			bool isCovered = false;
			for (int j = 0; j < bigger.Length; j++)
			{
				TutorialKey availableKey = bigger[j];
				if (!(availableKey.Name != requiredKey.Name))
				{
					if (availableKey.Count >= requiredKey.Count)
					{
						isCovered = true;
					}
				}
			}
			if (!isCovered)
			{
				return false;
			}
		}
		return true;
	}

	public static TutorialKey[] ToTutorialKeyArray(StaticString[] tags)
	{
		if (tags == null || tags.Length == 0)
		{
			return new TutorialKey[0];
		}
		// Duplicate tags are merged into one key; e.g. [A, B, A] gives A with Count 2 and B with
		// Count 1.
		Dictionary<StaticString, int> countByTag = new Dictionary<StaticString, int>();
		for (int i = 0; i < tags.Length; i++)
		{
			if (countByTag.ContainsKey(tags[i]))
			{
				countByTag[tags[i]]++;
			}
			else
			{
				countByTag[tags[i]] = 1;
			}
		}
		TutorialKey[] tutorialKeys = new TutorialKey[countByTag.Count];
		int keyIndex = 0;
		foreach (KeyValuePair<StaticString, int> tagCount in countByTag)
		{
			tutorialKeys[keyIndex] = new TutorialKey(tagCount.Key, tagCount.Value);
			keyIndex++;
		}
		return tutorialKeys;
	}

	public bool Contains(StaticString[] keys)
	{
		int matchCount = 0;
		// Counting stops once Count matches are seen. A plain key passes with at least Count
		// matches, an inverted key only with fewer. E.g. key A with Count 2 against [A, A, C]
		// passes when plain and fails when inverted.
		if (!this.Inverted)
		{
			for (int i = 0; i < keys.Length; i++)
			{
				if (this.Name == keys[i])
				{
					matchCount++;
					if (matchCount >= this.Count)
					{
						break;
					}
				}
			}
			if (matchCount < this.Count)
			{
				return false;
			}
		}
		else
		{
			for (int j = 0; j < keys.Length; j++)
			{
				if (this.Name == keys[j])
				{
					matchCount++;
					if (matchCount >= this.Count)
					{
						break;
					}
				}
			}
			if (matchCount >= this.Count)
			{
				return false;
			}
		}
		return true;
	}

	public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
		this.Count = serializer.SerializeAttribute<int>("Count", this.Count);
		this.Inverted = serializer.SerializeAttribute<bool>("Inverted", this.Inverted);
	}

	public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
	}
}
