using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Datatable description of a politics (a political leaning of populations).
/// </summary>
public class PoliticsDefinition : DatatableElement
{
	public static readonly StaticString NeutralPolitics = new StaticString("PoliticsNeutral");

	public PoliticsDefinition.PopulationModifierDefinition PopulationModifier { get; set; }

	public bool IsNeutral
	{
		get
		{
			return this.Name == PoliticsDefinition.NeutralPolitics;
		}
	}

	/// <summary>
	/// The population property whose value, when not zero, makes a population take up this politics.
	/// </summary>
	public class PopulationModifierDefinition
	{
		public StaticString TrendPropertyName { get; set; }
	}
}
