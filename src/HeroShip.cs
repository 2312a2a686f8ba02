using Cyrotor.Unity.Game;

/// <summary>
/// The ship a hero flies; it stands apart from the other ships of its garrison.
/// </summary>
public class HeroShip : Ship
{
	public HeroShip(GameEntityGUID guid) : base(guid)
	{
	}

	protected HeroShip()
	{
	}

	public Hero Hero { get; set; }
}
