/// <summary>
/// Describes a ground troop type: health, damage range, manpower cost, multipliers against
/// infantry, tanks and planes, and bonuses against improvements and population.
/// </summary>
public interface ITroopInfoProvider
{
	GroundBattleTroopType TroopType { get; }

	float MaxHealth { get; }

	float MinDamage { get; }

	float MaxDamage { get; }

	float ManPowerCost { get; }

	float MultiplierAgainstInfantry { get; }

	float MultiplierAgainstTank { get; }

	float MultiplierAgainstPlane { get; }

	float ImprovementDestructionBonus { get; }

	float PopulationDestructionBonus { get; }
}
