using Cyrotor.Unity.Framework;

/// <summary>
/// Every contender is ready: once each group's setup is submitted, the battle is loaded, its phase
/// controller built from the encounter sequence, and the first phase started.
/// </summary>
public class ServerEncounterState_LoadBattle : ServerEncounterState
{
	private bool[] setupPostedByGroup;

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

		this.setupPostedByGroup = new bool[encounter.Groups.Length];
	}

	public override void Run()
	{
		base.Run();
		Encounter encounter = this.ServerEncounter.GetEncounter();
		if (this.setupPostedByGroup == null)
		{
			return;
		}

		if (encounter == null)
		{
			this.ServerEncounter.RaiseError();
			return;
		}

		// A graphical player's group fights with the setup submitted from the battle setup screen.
		// The AI's choice is outside this code: a group no graphical player leads is submitted with
		// its setup as it stands, holding its default play.
		IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
		bool setupsSubmitted = true;
		for (int i = 0; i < encounter.Groups.Length; i++)
		{
			EncounterGroup group = encounter.Groups[i];
			if (group.HasSetupBeenValidated || group.Leader == null)
			{
				continue;
			}

			setupsSubmitted = false;
			Player player = (playerRepositoryService != null) ? playerRepositoryService.GetPlayerByEmpireIndex(group.Leader.Empire.Index) : null;
			if (!this.setupPostedByGroup[i] && (player == null || player.Type != PlayerType.Graphical))
			{
				this.setupPostedByGroup[i] = true;
				this.ServerEncounter.PostOrder(new OrderSubmitEncounterGroupSetup(encounter.GUID, group.Index, group.Setup));
			}
		}

		if (!setupsSubmitted)
		{
			return;
		}

		EncounterSequenceDefinition sequence = EncounterSequenceDefinition.GetEncounterSequenceDefinition(ServerEncounter.encounterSequenceName);
		if (sequence == null)
		{
			this.ServerEncounter.RaiseError("The encounter sequence cannot be found.");
			return;
		}

		this.ServerEncounter.EncounterController = new ServerEncounter.PhaseController(sequence.Phases.Length);
		this.ServerEncounter.BattleSimulation = new BattleSimulation(this.ServerEncounter.GetEncounterId(), encounter.Groups.Length, 0.1, encounter.GenerateEncounterEntityGUID(), null);
		this.ServerEncounter.PostOrder(new OrderResolveEncounterPlayStatuses(this.ServerEncounter.EncounterGUID));
		this.ServerEncounter.PostOrder(new OrderSetEncounterState(this.ServerEncounter.EncounterGUID, EncounterState.Loading));
		this.setupPostedByGroup = null;
		this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_StartBattlePhase));
	}
}
