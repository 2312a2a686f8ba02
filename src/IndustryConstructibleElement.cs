using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Something a star system builds with its industry: planet and star system improvements,
/// terraformations. Stackable ones may be queued more than once on the same context.
/// </summary>
public class IndustryConstructibleElement : ConstructibleElement
{
	public static readonly StaticString SubCategoryColony = new StaticString("SubCategoryColony");

	public static readonly StaticString SubCategoryOutpost = new StaticString("SubCategoryOutpost");

	public static readonly StaticString SubCategoryTradingCompanyStructure = new StaticString("SubCategoryTradingCompanyStructure");

	private static Dictionary<StaticString, IndustryConstructibleElement> constructiblesByName;

	public bool Stackable { get; set; }

	// What a cancelled construction of a refundable constructible has stocked is given back.
	[System.Xml.Serialization.XmlAttribute]
	public bool IsRefundable { get; set; }

	public bool IsWonder
	{
		get
		{
			return this.Category == StarSystemImprovementDefinition.ReadOnlyCategoryWonder || this.Category == StarSystemImprovementDefinition.ReadOnlyCategoryVictoryWonder;
		}
	}

	/// <summary>
	/// Indexes every industry constructible of the database by name, once the databases are loaded.
	/// </summary>
	public static void InitializeConstructibleReferences()
	{
		IndustryConstructibleElement.constructiblesByName = new Dictionary<StaticString, IndustryConstructibleElement>();
		IDatabase<IndustryConstructibleElement> database = Databases.GetDatabase<IndustryConstructibleElement>(false);
		if (database == null)
		{
			return;
		}

		foreach (IndustryConstructibleElement element in database.GetValues())
		{
			IndustryConstructibleElement.constructiblesByName[element.Name] = element;
		}
	}

	public static void UninitializeConstructibleReferences()
	{
		IndustryConstructibleElement.constructiblesByName = null;
	}
}
