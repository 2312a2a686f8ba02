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

		this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_StartBattlePhase));
	}
}
