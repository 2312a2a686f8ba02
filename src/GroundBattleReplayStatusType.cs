/// <summary>
/// Replay request status: none, requested, accepted or declined.
/// </summary>
public enum GroundBattleReplayStatusType
{
	None,
	Requested,
	Accepted,
	Declined
}
