/// <summary>
/// The alteration for the ship's arrival in the battle.
/// </summary>
public class Alteration_Arrival : Alteration
{
}
