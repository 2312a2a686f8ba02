/// <summary>
/// A ship line of a battle report's flotilla, seen from the other empire's side.
/// </summary>
public class BattleShipItem : GuiBehaviour
{
	public GuiBattleShip GuiBattleShip { get; private set; }

	public Empire OtherEmpire { get; private set; }

	public void Bind(GuiBattleShip guiBattleShip, Empire otherEmpire)
	{
		this.GuiBattleShip = guiBattleShip;
		this.OtherEmpire = otherEmpire;
	}

	public void Unbind()
	{
		this.GuiBattleShip = null;
		this.OtherEmpire = null;
	}
}
