/*
 * Defines a population trait fixed to the modifiers category that holds two arrays of modifier
 * definitions, a normal set and an assimilated set, each read from an XML list of Modifier
 * entries.
 */
using System.Xml.Serialization;

public class PopulationModifiersTrait : PopulationTrait
{
	public static readonly Cyrotor.StaticString SubCategoryAffinity = (Cyrotor.StaticString)"Affinity";

	public static readonly Cyrotor.StaticString SubCategoryPrimary = (Cyrotor.StaticString)"Primary";

	public static readonly Cyrotor.StaticString SubCategorySecondary = (Cyrotor.StaticString)"Secondary";

	public static readonly Cyrotor.StaticString SubCategoryCount = (Cyrotor.StaticString)"Count";

	/// <summary>
	/// Format pattern with one placeholder; string.Format with "Foo" gives
	/// "PopulationModifiersTraitCustomFooCount".
	/// </summary>
	public static readonly string CountPopulationModifiersTraitName = "PopulationModifiersTraitCustom{0}Count";

	/// <summary>
	/// Always returns the modifiers category, whatever the Category attribute in the data says.
	/// </summary>
	public override Cyrotor.StaticString Category => CategoryModifiersTrait;

	[XmlArray("Modifiers")]
	[XmlArrayItem("Modifier")]
	public PopulationModifierDefinition[] Modifiers { get; private set; }

	[XmlArray("AssimilatedModifiers")]
	[XmlArrayItem("Modifier")]
	public PopulationModifierDefinition[] AssimilatedModifiers { get; private set; }
}
