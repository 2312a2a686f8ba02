/// <summary>
/// What one strike did at a node, kept by the department of defense until the turn ends.
/// </summary>
public abstract class DamageReport
{
	protected DamageReport(GameNode gameNode)
	{
		this.GameNode = gameNode;
	}

	public GameNode GameNode { get; private set; }

	public abstract void AddDestroyedShip(Ship ship);

	public abstract void AddDamagedShip(Ship ship);

	public abstract void Release();
}
