using Cyrotor;

/// <summary>
/// What colonizing a planet of one type takes: built in the system's queue with the planet as
/// context, for the empires whose faction prerequisites pass.
/// </summary>
public class PlanetColonizationConstructibleElement : ConstructibleElement
{
	public static new readonly StaticString ReadOnlyCategory = new StaticString("CategoryPlanetColonization");

	public PlanetColonizationConstructibleElement()
	{
		this.Category = PlanetColonizationConstructibleElement.ReadOnlyCategory;
	}

	public StaticString PlanetType { get; set; }

	/// <summary>
	/// The colonized planet's spaceport takes the GUID reserved with the construction.
	/// </summary>
	public override int AdditionalGUIDsCount
	{
		get
		{
			return 1;
		}
	}
}
