using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Datatable description of a game setting: its items, its default, where it is kept (lobby data
/// and registry), and the conditions that make it visible or editable.
/// </summary>
public class GameSettingDefinition : DatatableElement
{
	// The item value that stands for "pick one of the other items at random".
	public const string RandomItem = "Random";

	private static readonly System.Random random = new System.Random();

	[XmlAttribute("DefaultName")]
	public string DefaultName { get; set; }

	[XmlAttribute("IsEditable")]
	public bool IsEditable { get; set; }

	[XmlAttribute("EditableValue")]
	public string EditableValue { get; set; }

	[XmlAttribute("LobbyDataName")]
	public string LobbyDataNameValue { get; set; }

	[XmlIgnore]
	public StaticString LobbyDataName
	{
		get
		{
			return this.LobbyDataNameValue;
		}
	}

	[XmlAttribute("RegistryPath")]
	public string RegistryPathValue { get; set; }

	[XmlIgnore]
	public StaticString RegistryPath
	{
		get
		{
			return this.RegistryPathValue;
		}
	}

	[XmlAttribute("SaveInRegistry")]
	public bool SaveInRegistry { get; set; }

	[XmlElement("Item")]
	public GameSettingDefinition.ItemDefinition[] ItemDefinitions { get; set; }

	[XmlElement("CounterIncrementer")]
	public GameSettingDefinition.CounterIncrementer[] CounterIncrementers { get; set; }

	[XmlElement("VisibleSetter")]
	public GameSettingDefinition.AccessibilitySetter VisibleSetter { get; set; }

	[XmlElement("EnableSetter")]
	public GameSettingDefinition.AccessibilitySetter EnableSetter { get; set; }

	public GameSettingDefinition.ItemDefinition GetItemDefinitionByName(string itemName)
	{
		if (this.ItemDefinitions == null)
		{
			return null;
		}
		for (int index = 0; index < this.ItemDefinitions.Length; index++)
		{
			if (this.ItemDefinitions[index].Name == itemName)
			{
				return this.ItemDefinitions[index];
			}
		}
		return null;
	}

	/// <summary>
	/// The enabled item closest in the list to the given one, looking below first; the given item
	/// itself when none is enabled.
	/// </summary>
	public GameSettingDefinition.ItemDefinition GetNearestValidSettingItem(GameSettingDefinition.ItemDefinition item, List<GameSettingDefinition.ItemDefinition> disabledItems)
	{
		if (this.ItemDefinitions == null)
		{
			return item;
		}
		int start = Array.IndexOf(this.ItemDefinitions, item);
		if (start < 0)
		{
			start = 0;
		}
		for (int distance = 1; distance < this.ItemDefinitions.Length; distance++)
		{
			int below = start - distance;
			if (below >= 0 && this.IsValidItem(this.ItemDefinitions[below], disabledItems))
			{
				return this.ItemDefinitions[below];
			}
			int above = start + distance;
			if (above < this.ItemDefinitions.Length && this.IsValidItem(this.ItemDefinitions[above], disabledItems))
			{
				return this.ItemDefinitions[above];
			}
		}
		return item;
	}

	/// <summary>
	/// The index of an item drawn at random among the setting's real items (not the random one);
	/// -1 when there is none.
	/// </summary>
	public int PickRandomItemIndex(GameSettingDefinition setting)
	{
		if (setting == null || setting.ItemDefinitions == null)
		{
			return -1;
		}
		List<int> candidates = new List<int>();
		for (int index = 0; index < setting.ItemDefinitions.Length; index++)
		{
			if (setting.ItemDefinitions[index].Name != GameSettingDefinition.RandomItem)
			{
				candidates.Add(index);
			}
		}
		if (candidates.Count == 0)
		{
			return -1;
		}
		return candidates[GameSettingDefinition.random.Next(candidates.Count)];
	}

	private bool IsValidItem(GameSettingDefinition.ItemDefinition item, List<GameSettingDefinition.ItemDefinition> disabledItems)
	{
		return item.Name != GameSettingDefinition.RandomItem && (disabledItems == null || !disabledItems.Contains(item));
	}

	public class ItemDefinition
	{
		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlElement("KeyValuePair")]
		public GameSettingDefinition.ItemDefinition.KeyValue[] KeyValuePairs { get; set; }

		public class KeyValue
		{
			[XmlAttribute("Key")]
			public string Key { get; set; }

			[XmlAttribute("Value")]
			public string Value { get; set; }
		}
	}

	public class GameSettingCondition
	{
		[XmlAttribute("GameSettingName")]
		public string GameSettingName { get; set; }

		[XmlAttribute("GameSettingValue")]
		public string GameSettingValue { get; set; }

		[XmlAttribute("CounterName")]
		public string CounterName { get; set; }

		[XmlAttribute("CounterLowerEqual")]
		public int CounterLowerEqual { get; set; }
	}

	// A set of conditions joined by AND or OR; Value is what the setter gives when they hold.
	public class AccessibilitySetter
	{
		[XmlAttribute("Operator")]
		public string Operator { get; set; }

		[XmlAttribute("Value")]
		public bool Value { get; set; }

		[XmlElement("GameSettingCondition")]
		public GameSettingDefinition.GameSettingCondition[] GameSettingConditions { get; set; }
	}

	// Counts one towards a named counter when its conditions hold.
	public class CounterIncrementer
	{
		[XmlAttribute("CounterName")]
		public string CounterNameValue { get; set; }

		[XmlIgnore]
		public StaticString CounterName
		{
			get
			{
				return this.CounterNameValue;
			}
		}

		[XmlAttribute("Operator")]
		public string Operator { get; set; }

		[XmlElement("GameSettingCondition")]
		public GameSettingDefinition.GameSettingCondition[] GameSettingConditions { get; set; }
	}
}
