/// <summary>
/// The alteration for the smoothing of the ship's turns.
/// </summary>
public class Alteration_RotationDamping : Alteration
{
}
