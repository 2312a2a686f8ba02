using System.Collections.Generic;

/// <summary>
/// Something weapons aim at as a whole (a flotilla, a citadel); the shot then hits one of its parts.
/// </summary>
public interface IBattleSimulationTarget : IBattleSimulationEntity
{
	List<BattleSimulationShieldData> ShieldData { get; }

	void AddTargeter();

	IBattleSimulationEntity GetEntityToTargetAtTime(IBattleSimulationEntity attacker, double shootStartTime, double hitTime, IBattleSimulationEntity preferredTarget = null);

	void RemoveTargeter();
}
