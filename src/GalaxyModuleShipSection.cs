/// <summary>
/// A section of a ship model, named after its model, with the share of its health left.
/// </summary>
public class GalaxyModuleShipSection : GalaxyModule, IGalaxyModuleSection
{
	public string SectionName { get; private set; }

	public float HealthProportion { get; set; }

	public void Reset(string modelName)
	{
		this.SectionName = modelName;
		this.HealthProportion = 1f;
	}
}
