// The game's gauge item of one hero unlock on the hero unlock side panel.
public class HeroUnlockGaugeItem : GuiBehaviour
{
	public AgeTransform Separator;

	public HeroUnlockGauge Gauge { get; private set; }

	public void Bind(HeroUnlockGauge gauge)
	{
		this.Gauge = gauge;
	}

	public void Unbind()
	{
		this.Gauge = null;
	}

	public void Refresh()
	{
	}
}
