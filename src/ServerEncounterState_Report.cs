/// <summary>
/// The phases are over: the encounter goes to its report, then waits for every contender to
/// validate it.
/// </summary>
public class ServerEncounterState_Report : ServerEncounterState
{
	public ServerEncounterState_Report(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		if (this.ServerEncounter.GetEncounter() == null)
		{
			this.ServerEncounter.RaiseError();
			return;
		}

		this.ServerEncounter.PostOrder(new OrderReportEncounter(this.ServerEncounter.EncounterGUID));
		this.ServerEncounter.PostStateChange(typeof(ServerEncounterState_WaitForContendersState), new object[]
		{
			EncounterContenderState.ReportAknowledged,
			-1f,
			new ServerEncounterState_WaitForContendersState.NextStateRequest(typeof(ServerEncounterState_ReportValidated))
		});
	}
}
