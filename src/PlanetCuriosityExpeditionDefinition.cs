using Cyrotor;

/// <summary>
/// A planet construction that searches a curiosity of the planet.
/// </summary>
public class PlanetCuriosityExpeditionDefinition : ConstructibleElement
{
	public static readonly new StaticString ReadOnlyCategory = new StaticString("PlanetCuriosityExpedition");

	public PlanetCuriosityExpeditionDefinition()
	{
		this.Category = PlanetCuriosityExpeditionDefinition.ReadOnlyCategory;
	}
}
