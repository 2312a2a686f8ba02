/// <summary>
/// A salvo's health changes: the ratio left and the change, both as shares of its maximum.
/// </summary>
public class GalaxyEncounterSalvoAlteration_UpdateHealth : GalaxyEncounterSalvoAlteration
{
	public GalaxyEncounterSalvoAlteration_UpdateHealth(int salvoId, double time, float healthRatio, float deltaHealthRatio) : base(salvoId, time)
	{
		this.HealthRatio = healthRatio;
		this.DeltaHealthRatio = deltaHealthRatio;
	}

	public float HealthRatio { get; private set; }

	public float DeltaHealthRatio { get; private set; }
}
