/// <summary>
/// A salvo is shot at from hitTime to endTime by the launcher salvo, with the given projectile
/// material.
/// </summary>
public class GalaxyEncounterSalvoAlteration_Attacked : GalaxyEncounterSalvoAlteration
{
	public GalaxyEncounterSalvoAlteration_Attacked(int salvoId, int projectileMaterialId, double hitTime, double endTime, int launcherSalvoId) : base(salvoId, hitTime)
	{
		this.ProjectileMaterialId = projectileMaterialId;
		this.EndTime = endTime;
		this.LauncherSalvoId = launcherSalvoId;
	}

	public int ProjectileMaterialId { get; private set; }

	public double EndTime { get; private set; }

	public int LauncherSalvoId { get; private set; }
}
