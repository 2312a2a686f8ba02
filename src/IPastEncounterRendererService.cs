using Cyrotor.Unity.Framework;

/// <summary>
/// Marks the places of the galaxy where encounters happened.
/// </summary>
public interface IPastEncounterRendererService : IService
{
	void AddPastEncounter(GalaxyPosition galaxyPosition);
}
