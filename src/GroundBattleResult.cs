/// <summary>
/// Seven result grades, from decisive defeat through a draw to decisive victory.
/// </summary>
public enum GroundBattleResult
{
	DecisiveDefeat,
	MajorDefeat,
	MinorDefeat,
	Draw,
	MinorVictory,
	MajorVictory,
	DecisiveVictory
}
