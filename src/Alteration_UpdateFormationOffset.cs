/// <summary>
/// The alteration for the ship's place in its formation.
/// </summary>
public class Alteration_UpdateFormationOffset : Alteration
{
}
