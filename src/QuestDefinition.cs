using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Datatable description of a quest: its category, tags and visibility.
/// </summary>
public class QuestDefinition : DatatableElement
{
	private Tags tags;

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
	public string[] XmlSerializableTags { get; set; }

	[XmlIgnore]
	public Tags Tags
	{
		get
		{
			if (this.tags == null)
			{
				this.tags = (this.XmlSerializableTags == null) ? new Tags() : new Tags(this.XmlSerializableTags);
			}
			return this.tags;
		}
	}

	[XmlAttribute("Hidden")]
	public bool Hidden { get; set; }

	[XmlAttribute("IsInstant")]
	public bool IsInstant { get; set; }

	// Who takes part and how: one empire alone, or several competing or cooperating.
	[XmlAttribute("QuestType")]
	public QuestType QuestType { get; set; }

	[XmlElement("QuestTriggeringContext")]
	public QuestTriggeringContext QuestTriggeringContext { get; set; }

	[XmlElement("Var")]
	public QuestVariableDefinition[] Variables { get; set; }

	[XmlElement("Step")]
	public QuestStepDefinition[] Steps { get; set; }

	// The droplist the quest's reward is drawn from when it completes; empty for none.
	[XmlAttribute("Droplist")]
	public string DroplistName { get; set; }

	// Null when the quest has no step of that name.
	public QuestStepDefinition GetStepDefinitionByName(StaticString stepName)
	{
		if (this.Steps == null)
		{
			return null;
		}
		for (int index = 0; index < this.Steps.Length; index++)
		{
			if (this.Steps[index].Name == stepName)
			{
				return this.Steps[index];
			}
		}
		return null;
	}
}
