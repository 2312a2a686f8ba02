/// <summary>
/// Exposes the terraform action in progress and a title for it.
/// </summary>
public interface ITerraformationInProgressProvider
{
	TerraformPlanetEmpireLocalAction TerraformationInProgress { get; }

	string Title { get; }
}
