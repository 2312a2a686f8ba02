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

		float damage = this.GetPropertyValue(SimulationProperties.Ship.DamagePerSecond) * (float)simulation.DeltaTime;
		float health = ship.GetPropertyValue(SimulationProperties.Ship.Health) - damage;
		ship.SetPropertyBaseValue(SimulationProperties.Ship.Health, health);
		ship.Refresh(true);
		simulation.AddInstruction(new EncounterReportInstruction_UpdateProperty(simulation.CurrentTime, ship.EncounterEntityGUID, SimulationProperties.Ship.Health, health, -damage));
		if (health <= 0f)
		{
			ship.SetStatus(EncounterEntityStatus.Destroyed, simulation, true);
			if (System.Array.TrueForAll(ship.Flotilla.Ships, other => other.Status != EncounterEntityStatus.Alive))
			{
				ship.Flotilla.SetStatus(EncounterEntityStatus.Destroyed, simulation, true);
			}
		}
	}
}
