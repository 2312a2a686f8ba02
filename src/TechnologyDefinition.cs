/*
 * Holds the data of one research technology read from XML: its visibility, cost modifiers and the
 * name of its stage. The stage name is turned into the stage definition on first read, and that
 * definition is kept.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A technology of the research tree, placed in a stage and shown according to its visibility.
/// </summary>
public class TechnologyDefinition : ScienceConstructibleElement
{
	/// <summary>
	/// Hides the base class's category constant with this type's own value.
	/// </summary>
	public new static readonly StaticString ReadOnlyCategory = "CategoryTechnology";
	public static readonly StaticString DefaultClassReadOnly = "ClassResearch";

	private TechnologyStageDefinition technologyStage;

	/// <summary>
	/// With XmlSerializer, DefaultValue only leaves the attribute out when the default is written;
	/// it does not set the value on read.
	/// </summary>
	[DefaultValue(TechnologyDefinitionVisibility.Visible)]
	[XmlAttribute("Visibility")]
	public TechnologyDefinitionVisibility Visibility { get; set; }

	/// <summary>
	/// Kept out of the research screen's stage listing.
	/// </summary>
	[DefaultValue(false)]
	[XmlAttribute("Hidden")]
	public bool Hidden { get; set; }

	[XmlAttribute("TechnologyStage")]
	public string XmlSerializableTechnologyStageReference
	{
		get
		{
			return (this.TechnologyStageReference == null) ? null : this.TechnologyStageReference.ToString();
		}

		set
		{
			// A null or empty name gives no reference. The cached stage is cleared so the next
			// read looks up the new name.
			this.TechnologyStageReference = string.IsNullOrEmpty(value) ? null : new StaticString(value);
			this.technologyStage = null;
		}
	}

	[XmlIgnore]
	public StaticString TechnologyStageReference { get; private set; }

	[XmlIgnore]
	public TechnologyStageDefinition TechnologyStage
	{
		get
		{
			// The lookup runs only while nothing is cached. If the database or the name is
			// missing, the stage stays null and each later read tries again.
			if (this.technologyStage == null && !StaticString.IsNullOrEmpty(this.TechnologyStageReference))
			{
				IDatabase<TechnologyStageDefinition> database = Databases.GetDatabase<TechnologyStageDefinition>(false);
				if (database != null)
				{
					database.TryGetValue(this.TechnologyStageReference, out this.technologyStage);
				}
			}

			return this.technologyStage;
		}
	}

	[DefaultValue(0f)]
	[XmlAttribute("BuyoutCostModifier")]
	public float BuyoutCostModifier { get; set; }

	[XmlElement(Type = typeof(CostReduction), ElementName = "CostReduction")]
	public CostReduction[] CostReductions { get; set; }

	/// <summary>
	/// Skipped by the XML serializer, so it holds only what code assigns.
	/// </summary>
	[XmlIgnore]
	public Tags IgnoreContextTags { get; set; }

	[XmlIgnore]
	public StaticString DefaultClass
	{
		get
		{
			// Every instance returns the same constant.
			return TechnologyDefinition.DefaultClassReadOnly;
		}
	}

	/// <summary>
	/// Nested name of the visibility values, as the gui wrapper provider reads them.
	/// </summary>
	public static class VisibilityAccessibility
	{
		public const TechnologyDefinitionVisibility Visible = TechnologyDefinitionVisibility.Visible;
		public const TechnologyDefinitionVisibility Hidden = TechnologyDefinitionVisibility.Hidden;
		public const TechnologyDefinitionVisibility VisibleWhenUnlocked = TechnologyDefinitionVisibility.VisibleWhenUnlocked;
	}
}
