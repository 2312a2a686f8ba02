/// <summary>
/// Event data pairing a terraformation definition with its planet, both fixed at construction.
/// </summary>
public class PlanetTerraformationEventArgs : System.EventArgs
{
	public PlanetTerraformationEventArgs(PlanetTerraformationDefinition planetTerraformationDefinition, Planet planet)
	{
		this.PlanetTerraformationDefinition = planetTerraformationDefinition;
		this.Planet = planet;
	}

	public PlanetTerraformationDefinition PlanetTerraformationDefinition { get; private set; }

	public Planet Planet { get; private set; }
}
