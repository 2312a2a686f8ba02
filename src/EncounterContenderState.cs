/// <summary>
/// A contender's progress through an encounter, in order: later states compare greater.
/// </summary>
public enum EncounterContenderState
{
	Setup,
	ReadyForBattle,
	BattlePhaseInProgress,
	ReadyForReport,
	ReportAknowledged,
	ReportValidated
}
