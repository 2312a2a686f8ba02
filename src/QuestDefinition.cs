using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Datatable description of a quest: its category, tags and visibility.
/// </summary>
public class QuestDefinition : DatatableElement
{
	public static readonly StaticString CategoryDeed = new StaticString("Deed");

	public static readonly StaticString CategoryMinorFaction = new StaticString("MinorFaction");

	public static readonly StaticString CategoryNarrativeEvent = new StaticString("NarrativeEvent");

	public static readonly StaticString SubCategoryMetaplot = new StaticString("Metaplot");

	public static readonly StaticString TagBeginTurn = new StaticString("BeginTurn");

	[XmlIgnore]
	public StaticString Category { get; set; }

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return (this.Category == null) ? null : this.Category.ToString();
		}
		set
		{
			this.Category = (value == null) ? null : new StaticString(value);
		}
	}

	[XmlIgnore]
	public StaticString SubCategory { get; set; }

	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory
	{
		get
		{
			return (this.SubCategory == null) ? null : this.SubCategory.ToString();
		}
		set
		{
			this.SubCategory = (value == null) ? null : new StaticString(value);
		}
	}

	[XmlElement("Tag")]
	public StaticString[] Tags { get; set; }

	[XmlAttribute("Hidden")]
	public bool Hidden { get; set; }

	[XmlAttribute("IsInstant")]
	public bool IsInstant { get; set; }
}
