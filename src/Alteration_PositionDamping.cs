/// <summary>
/// The alteration for the smoothing of the ship's moves.
/// </summary>
public class Alteration_PositionDamping : Alteration
{
}
