// The game's panel of a reinforcement fleet in the battle setup.
public class ReinforcementGarrisonSetupPanel : BattleGarrisonPanel
{
	public bool ShowHeroShip { get; set; }
}
