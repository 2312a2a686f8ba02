/*
 * Describes the new game setup screen as XML. The window holds Category elements, and each
 * category holds setting entries directly and, optionally, named advanced settings groups with
 * entries of the same type. Each entry names a setting, its control type, an in-game visibility,
 * an optional prefab path and free name and value pairs.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class NewGameScreenGuiElement : WindowGuiElement
{
	/// <summary>
	/// Chosen per category through SettingStyle; Standard is the serializer default, so it is left
	/// out when written.
	/// </summary>
	public enum SettingPrefabStyle
	{
		Standard,
		Compact
	}

	public class Category
	{
		[XmlAttribute]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Width and Height are attributes whose value 40 is left out when written.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(40)]
		public int Width
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(40)]
		public int Height
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(NewGameScreenGuiElement.SettingPrefabStyle.Standard)]
		public NewGameScreenGuiElement.SettingPrefabStyle SettingStyle
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(false)]
		public bool WithBanner
		{
			get;
			set;
		}

		[XmlElement(ElementName = "Entry", Type = typeof(NewGameScreenGuiElement.Category.NewGameEntry))]
		public NewGameScreenGuiElement.Category.NewGameEntry[] Entries
		{
			get;
			set;
		}

		[XmlElement(ElementName = "AdvancedSettingsGroup", Type = typeof(NewGameScreenGuiElement.Category.AdvancedSettingsGroup))]
		public NewGameScreenGuiElement.Category.AdvancedSettingsGroup[] AdvancedSettingsGroups
		{
			get;
			set;
		}

		public class NewGameEntry
		{
			/// <summary>
			/// Values for VisibleInGame; Invisible is the serializer default, so it is left out
			/// when written.
			/// </summary>
			public enum InGameVisibility
			{
				Invisible,
				ReadOnly,
				Editable
			}

			[XmlIgnore]
			public StaticString Name
			{
				get;
				set;
			}

			/// <summary>
			/// The serializer sets Name through this string; the StaticString itself is ignored.
			/// </summary>
			[XmlAttribute("Name")]
			public string XmlSerializableName
			{
				get
				{
					return this.Name;
				}
				set
				{
					this.Name = value;
				}
			}

			[XmlAttribute]
			public Gui.ControlType Type
			{
				get;
				set;
			}

			[XmlAttribute]
			[DefaultValue(NewGameScreenGuiElement.Category.NewGameEntry.InGameVisibility.Invisible)]
			public NewGameScreenGuiElement.Category.NewGameEntry.InGameVisibility VisibleInGame
			{
				get;
				set;
			}

			/// <summary>
			/// The XML attribute is named Prefab, not PrefabPath.
			/// </summary>
			[XmlAttribute("Prefab")]
			public string PrefabPath
			{
				get;
				private set;
			}

			[XmlElement(ElementName = "ExtraValue", Type = typeof(NewGameScreenGuiElement.Category.NewGameEntry.ExtraValue))]
			public NewGameScreenGuiElement.Category.NewGameEntry.ExtraValue[] ExtraValues
			{
				get;
				set;
			}

			public class ExtraValue
			{
				[XmlAttribute]
				public string Name
				{
					get;
					set;
				}

				[XmlAttribute]
				public string Value
				{
					get;
					set;
				}
			}
		}

		public class AdvancedSettingsGroup
		{
			[XmlAttribute]
			public string Name
			{
				get;
				set;
			}

			/// <summary>
			/// Groups reuse NewGameEntry, so entries inside a group take the same attributes as
			/// those directly under a Category.
			/// </summary>
			[XmlElement(ElementName = "Entry", Type = typeof(NewGameScreenGuiElement.Category.NewGameEntry))]
			public NewGameScreenGuiElement.Category.NewGameEntry[] Entries
			{
				get;
				set;
			}
		}
	}

	[XmlElement(ElementName = "Category", Type = typeof(NewGameScreenGuiElement.Category))]
	public NewGameScreenGuiElement.Category[] Categories
	{
		get;
		set;
	}
}
