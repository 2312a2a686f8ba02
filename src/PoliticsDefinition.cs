using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Datatable description of a politics (a political leaning of populations).
/// </summary>
public class PoliticsDefinition : DatatableElement
{
	public static readonly StaticString NeutralPolitics = new StaticString("PoliticsNeutral");

	public PoliticsDefinition.PopulationModifierDefinition PopulationModifier { get; set; }

	/// <summary>
	/// The experience at which the politics reaches its top experience status.
	/// </summary>
	[XmlAttribute("MaximumExperience")]
	public float MaximumExperience { get; set; }

	public bool IsNeutral
	{
		get
		{
			return this.Name == PoliticsDefinition.NeutralPolitics;
		}
	}

	public float FindMaximumPoliticsExperienceScore()
	{
		return this.MaximumExperience;
	}

	/// <summary>
	/// The population property whose value, when not zero, makes a population take up this politics.
	/// </summary>
	public class PopulationModifierDefinition
	{
		public StaticString TrendPropertyName { get; set; }
	}
}
