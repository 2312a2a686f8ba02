/// <summary>
/// A section of a ship model (hull, wings...) with the share of its health left.
/// </summary>
public interface IGalaxyModuleSection
{
	string SectionName { get; }

	float HealthProportion { get; set; }
}
