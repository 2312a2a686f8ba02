/// <summary>
/// Kinds of battle-viewing play data passed to the analytics service's Notify.
/// </summary>
public enum PrismDataType
{
	BattleWatched,
	BattleRewatched,
	BattleUsedAdvancedSetup,
	BattleUsedAdvancedReport
}
