/// <summary>
/// A ship's weapon in the battle simulation: each step it deals its damage per second to a ship of an
/// enemy flotilla, which is destroyed when its health runs out.
/// </summary>
public class BattleSimulationModule_Weapon : BattleSimulationModule
{
	public override void PhaseUpdate(BattleSimulation simulation)
	{
		base.PhaseUpdate(simulation);
		if (!simulation.IsBattlePhase || this.Status != EncounterEntityStatus.Alive || this.section.Ship.Status != EncounterEntityStatus.Alive)
		{
			return;
		}

		IBattleSimulationTarget target = null;
		for (int i = 0; i < simulation.Targets.Count && target == null; i++)
		{
			if (simulation.Targets[i].GroupEncounterGUID != this.GroupEncounterGUID && simulation.Targets[i].Status == EncounterEntityStatus.Alive)
			{
				target = simulation.Targets[i];
			}
		}

		BattleSimulationShip ship = (target == null) ? null : target.GetEntityToTargetAtTime(this, simulation.CurrentTime, simulation.CurrentTime) as BattleSimulationShip;
		if (ship == null || ship.Status != EncounterEntityStatus.Alive)
		{
			return;
		}

		ship.ReceiveDamage(this.GetPropertyValue(SimulationProperties.Ship.DamagePerSecond) * (float)simulation.DeltaTime, simulation);
	}
}
