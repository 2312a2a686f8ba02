/// <summary>
/// What a client reports of its end-of-turn dump, compared with the host's to tell whether the
/// games are still in step.
/// </summary>
public class GameDiagnosticsInfo
{
	public GameDiagnosticsInfo(int turn, string checksum, DumpingMethod dumpingMethod)
	{
		this.Turn = turn;
		this.Checksum = checksum;
		this.DumpingMethod = dumpingMethod;
	}

	public int Turn { get; private set; }

	public string Checksum { get; private set; }

	public DumpingMethod DumpingMethod { get; private set; }
}
