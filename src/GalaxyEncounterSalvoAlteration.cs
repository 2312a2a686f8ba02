/// <summary>
/// A change to one salvo's effects, starting at Time.
/// </summary>
public abstract class GalaxyEncounterSalvoAlteration
{
	protected GalaxyEncounterSalvoAlteration(int salvoId, double time)
	{
		this.SalvoId = salvoId;
		this.Time = time;
	}

	public int SalvoId { get; private set; }

	public double Time { get; private set; }
}
