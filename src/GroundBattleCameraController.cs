using UnityEngine;

/// <summary>
/// Camera controller of the ground battle view level, looking at the star system of the battle.
/// </summary>
public class GroundBattleCameraController : MonoBehaviour, ICameraController
{
	public float FieldOfView { get; set; }

	public GalaxyStarSystem StarSystem { get; private set; }

	public GalaxyViewLevel_GroundBattle GalaxyViewLevel { get; private set; }

	public void BindStarSystem(GalaxyStarSystem starSystem)
	{
		this.StarSystem = starSystem;
	}

	public void SetGalaxyViewLevel_GroundBattle(GalaxyViewLevel_GroundBattle galaxyViewLevel)
	{
		this.GalaxyViewLevel = galaxyViewLevel;
	}
}
