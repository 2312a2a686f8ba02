/// <summary>
/// A ship on a battle card that the player may drag to another flotilla.
/// </summary>
public class EncounterPlayShipItemInteractive : EncounterPlayShipItem
{
}
