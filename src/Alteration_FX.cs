/// <summary>
/// The alteration for the ship's effects.
/// </summary>
public class Alteration_FX : Alteration
{
}
