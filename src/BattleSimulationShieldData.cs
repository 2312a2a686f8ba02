/// <summary>
/// A shield bubble around a target: who raises it, how wide it is, and whether it is up.
/// </summary>
public class BattleSimulationShieldData
{
	public BattleSimulationShieldData(IBattleSimulationEntity shieldOwner, float shieldRadius)
	{
		this.ShieldOwner = shieldOwner;
		this.ShieldRadius = shieldRadius;
		this.IsActive = true;
	}

	public bool IsActive { get; set; }

	public IBattleSimulationEntity ShieldOwner { get; private set; }

	public float ShieldRadius { get; set; }
}
