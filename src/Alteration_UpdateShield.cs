/// <summary>
/// The alteration for the ship's shield look.
/// </summary>
public class Alteration_UpdateShield : Alteration
{
}
