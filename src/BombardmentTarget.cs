/// <summary>
/// The mark shown on the ground where a bombardment shell will land.
/// </summary>
public class BombardmentTarget : GroundBattleVFX
{
}
