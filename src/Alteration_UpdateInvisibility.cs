/// <summary>
/// The alteration for the ship's invisibility look.
/// </summary>
public class Alteration_UpdateInvisibility : Alteration
{
}
