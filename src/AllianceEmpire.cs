/// <summary>
/// An empire's membership in an alliance, with the turn it joined.
/// </summary>
public class AllianceEmpire
{
	public AllianceEmpire(Empire empire, int joinTurn)
	{
		this.Empire = empire;
		this.JoinTurn = joinTurn;
	}

	public Empire Empire { get; private set; }

	public int JoinTurn { get; private set; }
}
