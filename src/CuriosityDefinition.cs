using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A kind of curiosity found on planets: how hard it is to search, what it shows as and whether
/// colonizing its planet discovers it.
/// </summary>
public class CuriosityDefinition : DatatableElement
{
	public static readonly StaticString ReadOnlyCategory = new StaticString("Curiosity");

	public static readonly StaticString DisplayedTypeGuardian = new StaticString("Guardian");

	public int Difficulty { get; set; }

	public StaticString DisplayedType { get; set; }

	public bool DiscoverOnColonization { get; set; }

	/// <summary>
	/// The expeditions that can search it, best first.
	/// </summary>
	public PlanetCuriosityExpeditionDefinition[] PlanetCuriosityExpeditionDefinitions { get; set; }
}
