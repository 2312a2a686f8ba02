/// <summary>
/// The events a battle simulation raises.
/// </summary>
public enum EncounterEventType
{
	PhaseStart,
	BattleEnd,
	EnterArea,
	ExitArea,
	CitadelAttack_SalvoLaunched,
	CitadelAttack_PrepareHitTarget,
	CitadelAttack_HitTarget,
	CitadelAttack_HitShield,
	CitadelAttack_PostHitTarget
}
