using Cyrotor.Unity.Framework;

/// <summary>
/// Every contender is ready: the battle is loaded, its phase controller built from the encounter
/// sequence, and the first phase started.
/// </summary>
public class ServerEncounterState_LoadBattle : ServerEncounterState
{
	public ServerEncounterState_LoadBattle(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Encounter encounter = this.ServerEncounter.GetEncounter();
		if (encounter == null)
		{
			this.ServerEncounter.RaiseError();
			return;
		}

		// A group nobody chose a play for (the AI, or a player who let the setup run out) fights with
		// its setup's default play.
		for (int i = 0; i < encounter.Groups.Length; i++)
		{
			EncounterGroup group = encounter.Groups[i];
			if (group.PlayDefinition == null && group.Setup != null && group.Setup.PlayDefinition != null)
			{
				this.ServerEncounter.PostOrder(new OrderSubmitEncounterGroupSetup(encounter.GUID, group.Index, group.Setup));
			}
		}

		EncounterSequenceDefinition sequence = EncounterSequenceDefinition.GetEncounterSequenceDefinition(ServerEncounter.encounterSequenceName);
		int phaseCount = (sequence != null && sequence.Phases != null) ? sequence.Phases.Length : 1;
		this.ServerEncounter.EncounterController = new ServerEncounter.PhaseController(phaseCount);
		this.ServerEncounter.BattleSimulation = new BattleSimulation(this.ServerEncounter.GetEncounterId(), encounter.Groups.Length, 0.1, encounter.GenerateEncounterEntityGUID(), null);
		this.ServerEncounter.PostOrder(new OrderSetEncounterState(this.ServerEncounter.EncounterGUID, EncounterState.Loading));
		this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_StartBattlePhase));
	}
}
