/// <summary>
/// A faction an empire can be played with (as opposed to the minor factions of the galaxy).
/// </summary>
public class MajorFaction : Faction
{
}
