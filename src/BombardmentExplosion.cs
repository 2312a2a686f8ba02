/// <summary>
/// A bombardment shell exploding on a unit.
/// </summary>
public class BombardmentExplosion : GroundBattleVFX
{
	public GroundBattleUnit Unit { get; private set; }

	public void Init(GroundBattleTerrainRenderer groundBattleRenderer, GroundBattleUnit unit, GroundBattleOpponent opponent, float delay = 0f)
	{
		this.Unit = unit;
		this.Init(groundBattleRenderer, opponent, delay);
	}
}
