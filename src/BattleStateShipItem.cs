// The game's item of one ship in a battle state group panel.
public class BattleStateShipItem : GuiBehaviour
{
	public AgeControlToggle SelectionToggle;

	public AgeTooltip Tooltip;

	public GuiBattleShip GuiBattleShip { get; private set; }

	public bool Destroying { get; private set; }

	public void Setup(GuiBattleShip guiBattleShip)
	{
		this.GuiBattleShip = guiBattleShip;
		this.Destroying = false;
	}

	public void Refresh()
	{
		if (this.Tooltip != null)
		{
			this.Tooltip.Target = this.GuiBattleShip;
		}
	}

	public void StartDestroyAnimation()
	{
		this.Destroying = true;
	}

	public void Release()
	{
		this.GuiBattleShip = null;
	}
}
