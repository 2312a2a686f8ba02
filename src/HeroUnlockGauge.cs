using Cyrotor;

/// <summary>
/// A gauge of hero class points gathered from one resource; a hero can be unlocked when it fills.
/// </summary>
public class HeroUnlockGauge
{
	public HeroUnlockGauge(StaticString resourceName)
	{
		this.ResourceName = resourceName;
	}

	public StaticString ResourceName { get; private set; }

	public float Points { get; set; }
}
