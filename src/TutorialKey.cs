using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// A tag with a required occurrence count; Inverted turns it into a "fewer than Count" test.
/// </summary>
public class TutorialKey : ISerializable
{
	public TutorialKey(StaticString name, int count)
	{
		this.Name = name;
		this.Count = count;
	}

	public TutorialKey()
	{
		// A key read from XML without a Count attribute needs one occurrence.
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

	/// <summary>
	/// True when every key in smaller has a same-named key in bigger with at least its count. An
	/// empty smaller is always true.
	/// </summary>
	public static bool CompareKeys(TutorialKey[] bigger, TutorialKey[] smaller)
	{
		for (int i = 0; i < smaller.Length; i++)
		{
			TutorialKey tutorialKey = smaller[i];
			bool flag = false;
			for (int j = 0; j < bigger.Length; j++)
			{
				TutorialKey tutorialKey2 = bigger[j];
				if (!(tutorialKey2.Name != tutorialKey.Name))
				{
					if (tutorialKey2.Count >= tutorialKey.Count)
					{
						flag = true;
					}
				}
			}
			if (!flag)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Collapses repeated tags into counted keys, e.g. {A, A, B} gives A×2 and B×1. Key order
	/// follows dictionary enumeration and is not guaranteed.
	/// </summary>
	public static TutorialKey[] ToTutorialKeyArray(StaticString[] tags)
	{
		if (tags == null || tags.Length == 0)
		{
			return new TutorialKey[0];
		}
		Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
		for (int i = 0; i < tags.Length; i++)
		{
			if (dictionary.ContainsKey(tags[i]))
			{
				dictionary[tags[i]]++;
			}
			else
			{
				dictionary[tags[i]] = 1;
			}
		}
		TutorialKey[] array = new TutorialKey[dictionary.Count];
		int num = 0;
		foreach (KeyValuePair<StaticString, int> keyValuePair2 in dictionary)
		{
			array[num] = new TutorialKey(keyValuePair2.Key, keyValuePair2.Value);
			num++;
		}
		return array;
	}

	/// <summary>
	/// Normal keys need Name at least Count times in keys, e.g. Count 2 over {A, B, A} passes for
	/// A. Inverted keys pass only when Name appears fewer than Count times. Counting stops once
	/// Count is reached.
	/// </summary>
	public bool Contains(StaticString[] keys)
	{
		int num = 0;
		if (!this.Inverted)
		{
			for (int i = 0; i < keys.Length; i++)
			{
				if (this.Name == keys[i])
				{
					num++;
					if (num >= this.Count)
					{
						break;
					}
				}
			}
			if (num < this.Count)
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
					num++;
					if (num >= this.Count)
					{
						break;
					}
				}
			}
			if (num >= this.Count)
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
