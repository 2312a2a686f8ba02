using Cyrotor;

/// <summary>
/// A game entity a quest may be started on, named by GUID.
/// </summary>
public struct QuestTargetEntity
{
	public GameEntityGUID GUID;
}
