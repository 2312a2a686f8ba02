/*
 * Base datatable element for population traits: category, sub-category, cost, a custom-visibility
 * flag, key/value tags, sub-trait references and commands. XML reads string properties, which
 * convert to and from StaticString values, while code reads the StaticString properties. Setting
 * the Tags text rebuilds the parsed tag list at once, so the two stay in step. Subclasses override
 * Category with a fixed value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class PopulationTrait : DatatableElement
{
	private PopulationTrait[] subtraits;

	private string xmlSerializableTags;

	public static readonly Cyrotor.StaticString CategoryPoliticalTrait = (Cyrotor.StaticString)"CategoryPoliticalTrait";

	public static readonly Cyrotor.StaticString CategoryModifiersTrait = (Cyrotor.StaticString)"CategoryModifiersTrait";

	public static readonly Cyrotor.StaticString CategoryCollectionBonusTrait = (Cyrotor.StaticString)"CategoryCollectionBonusTrait";

	private List<KeyValuePair<Cyrotor.StaticString, Cyrotor.StaticString>> tags = new List<KeyValuePair<Cyrotor.StaticString, Cyrotor.StaticString>>();

	private const char TagsSeparator = ',';

	[XmlIgnore]
	public virtual Cyrotor.StaticString Category { get; private set; }

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return (string)Category;
		}
		private set
		{
			Category = (Cyrotor.StaticString)value;
		}
	}

	[XmlIgnore]
	public Cyrotor.StaticString SubCategory { get; private set; }

	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get
		{
			return (string)SubCategory;
		}
		private set
		{
			SubCategory = (Cyrotor.StaticString)value;
		}
	}

	[DefaultValue(0)]
	[XmlAttribute("Cost")]
	public int Cost { get; private set; }

	/// <summary>
	/// DefaultValue only guides serialization; the constructor is what sets true when the attribute
	/// is absent.
	/// </summary>
	[DefaultValue(true)]
	[XmlAttribute("ShowInCustom")]
	public bool ShowInCustom { get; private set; }

	[XmlElement("Tags")]
	public string XmlSerializableTags
	{
		get
		{
			return xmlSerializableTags;
		}
		private set
		{
			xmlSerializableTags = value;
			// Cleared first so that each assignment replaces the previous tags instead of
			// appending to them.
			tags.Clear();
			if (string.IsNullOrEmpty(value))
			{
				return;
			}
			// Empty entries are dropped before pairing, and entries are not trimmed, so "A,,B"
			// gives (A, B) and "A, B" gives key "A" with value " B".
			string[] tagEntries = value.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < tagEntries.Length; i += 2)
			{
				// An odd trailing entry has no value and is skipped: "A,B,C" yields only (A, B).
				if (i + 1 >= tagEntries.Length)
				{
					break;
				}
				tags.Add(new KeyValuePair<Cyrotor.StaticString, Cyrotor.StaticString>((Cyrotor.StaticString)tagEntries[i], (Cyrotor.StaticString)tagEntries[i + 1]));
			}
		}
	}

	[XmlIgnore]
	public List<KeyValuePair<Cyrotor.StaticString, Cyrotor.StaticString>> Tags => tags;

	[XmlIgnore]
	public PopulationTrait[] Subtraits => XmlNamedReference.GetInstancesFromXmlReferences(XmlSerializableSubtraits, ref subtraits);

	[XmlElement("Subtrait")]
	public XmlNamedReference[] XmlSerializableSubtraits { get; private set; }

	[XmlElement("Command")]
	public FactionTrait.Command[] Commands { get; private set; }

	public DownloadableContentRestrictionCategory DownloadableContentRestrictionCategory => DownloadableContentRestrictionCategory.PopulationTrait;

	public PopulationTrait()
	{
		ShowInCustom = true;
	}
}
