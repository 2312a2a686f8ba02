/// <summary>
/// The alteration for the ship's stall when it stops.
/// </summary>
public class Alteration_Stall : Alteration
{
}
