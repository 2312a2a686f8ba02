/// <summary>
/// Keeps the game's statistics as snapshots, one per turn, named after TurnSnapshotId and the turn number.
/// </summary>
public static class GameStatisticsManager
{
	public const string TurnSnapshotId = "Turn{0}";
}
