/// <summary>
/// The game's statistics snapshot as it stood when an end-of-game summary was made, copied so
/// that later turns don't change it.
/// </summary>
public class EndGameSnapshot : Snapshot
{
	public EndGameSnapshot()
	{
	}

	public EndGameSnapshot(Snapshot snapshot)
	{
		if (snapshot != null)
		{
			this.CopyFrom(snapshot);
		}
	}
}
