// The game's GUI wrapper around a probe (tooltip target of the probe label).
public class GuiProbe
{
	public GuiProbe(Probe probe)
	{
		this.Probe = probe;
	}

	public Probe Probe { get; private set; }

	public int RemainingLifetime
	{
		get
		{
			return this.Probe.RemainingLifetime;
		}
	}
}
