/// <summary>
/// The shield of a ship model: powered or not, with the look it uses (the default one until
/// another is set); a blink is counted, not drawn.
/// </summary>
public class GalaxyModuleShield : GalaxyModule
{
	public bool ShieldPowered = true;

	private HxFxShieldData shieldData;

	public HxFxShieldData DefaultShieldData { get; private set; }

	public int BlinkCount { get; private set; }

	public HxFxShieldData ShieldData
	{
		get
		{
			return this.shieldData ?? this.DefaultShieldData;
		}
		set
		{
			this.shieldData = value;
		}
	}

	public void SetDefaultShieldData(HxFxShieldData defaultShieldData)
	{
		this.DefaultShieldData = defaultShieldData;
	}

	public void Blink()
	{
		this.BlinkCount++;
	}
}
