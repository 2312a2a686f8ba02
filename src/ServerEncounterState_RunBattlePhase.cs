/// <summary>
/// A battle phase is running; once it is over the next one is started.
/// </summary>
public class ServerEncounterState_RunBattlePhase : ServerEncounterState
{
	public ServerEncounterState_RunBattlePhase(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}

	public override void Run()
	{
		base.Run();
		if (this.ServerEncounter.GetEncounter() == null)
		{
			this.ServerEncounter.RaiseError();
			return;
		}

		// The groups join the simulation at its first phase, once their plays are parsed.
		BattleSimulation simulation = this.ServerEncounter.BattleSimulation;
		ServerEncounter.PhaseController controller = this.ServerEncounter.EncounterController;
		Encounter encounter = this.ServerEncounter.GetEncounter();
		// Groups join only when the first phase runs; a group with null flotillas leaves its
		// simulation slot empty.
		if (controller.PhaseIndex == 0)
		{
			for (int i = 0; i < encounter.Groups.Length; i++)
			{
				if (encounter.Groups[i].Flotillas != null)
				{
					simulation.Groups[i] = new BattleSimulationGroup();
					// Each group's ignition coroutine runs to completion before the group is
					// registered.
					Cyrotor.Coroutine.StartCoroutine(simulation.Groups[i].Ignite(simulation, encounter.Groups[i])).RunUntilIsFinished();
					simulation.Register(simulation.Groups[i]);
				}
			}
		}

		EncounterPhaseDefinition phase = EncounterSequenceDefinition.GetEncounterSequenceDefinition(ServerEncounter.encounterSequenceName).Phases[controller.PhaseIndex];
		// The whole phase runs within this one Run call: if the current time is 12 and the
		// duration is 30, updates continue until the time reaches 42.
		double phaseEndTime = simulation.CurrentTime + phase.Duration;
		// The phase is last when PhaseIndex + 1 reaches PhaseCount, for example index 2 of 3.
		simulation.BeginPhase(controller.PhaseIndex, phase, controller.PhaseIndex + 1 >= controller.PhaseCount);
		while (simulation.CurrentTime < phaseEndTime)
		{
			simulation.Update();
		}

		if (controller.PhaseIndex + 1 >= controller.PhaseCount)
		{
			simulation.ReportBattleEnd(encounter);
		}

		this.ServerEncounter.PostOrder(new OrderSendEncounterPhaseReport(this.ServerEncounter.EncounterGUID, simulation.EndPhase()));
		// After the phase report, control returns to StartBattlePhase for the next phase.
		this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_StartBattlePhase));
	}
}
