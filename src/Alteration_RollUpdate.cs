/// <summary>
/// The alteration for the ship's roll in turns.
/// </summary>
public class Alteration_RollUpdate : Alteration
{
}
