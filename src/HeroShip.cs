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

	// Out of any garrison, the ship is its hero's empire's.
	public override Empire Empire
	{
		get
		{
			if (base.Empire != null)
			{
				return base.Empire;
			}
			return (this.Hero != null) ? this.Hero.Empire : null;
		}
	}
}
