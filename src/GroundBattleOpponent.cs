/// <summary>
/// The two sides of a ground battle: attacker and defender.
/// </summary>
public enum GroundBattleOpponent
{
	Attacker,
	Defender
}
