/// <summary>
/// Where an encounter is, from its creation to its end.
/// </summary>
public enum EncounterState
{
	MatchmakingCreation,
	Setup,
	Loading,
	InProgress,
	Ongoing,
	Report,
	ReportValidated,
	Replay,
	Finished
}
