/// <summary>
/// The report is validated: the encounter is marked so, then finished.
/// </summary>
public class ServerEncounterState_ReportValidated : ServerEncounterState
{
	public ServerEncounterState_ReportValidated(ServerEncounter serverEncounter) : base(serverEncounter)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.ServerEncounter.PostOrder(new OrderReportValidatedEncounter(this.ServerEncounter.EncounterGUID));
		this.ServerEncounter.PostOrder(new OrderFinalizeEncounter(this.ServerEncounter.EncounterGUID));
	}
}
