/// <summary>
/// Ground battle states, including either side's victory, three abort causes and replay.
/// </summary>
public enum GroundBattleState
{
	Standy,
	Ongoing,
	AttackerVictory,
	DefenderVictory,
	Aborted_AttackerEliminated,
	Aborted_DiplomaticRelationChange,
	Aborted_ColonizedStarSystemNotExistingAnymore,
	Replay
}
