/// <summary>
/// The kind of element a downloadable content restriction gates.
/// </summary>
public enum DownloadableContentRestrictionCategory
{
	Faction,
	FactionAffinity,
	FactionAffinityMapping,
	FactionTrait,
	Hero,
	HullGuiElement,
	Mapping,
	Population,
	PopulationTrait,
	Setting,
	ShipCustomSkin
}
