/// <summary>
/// Whether a player's machine is this one or another.
/// </summary>
public enum PlayerLocation
{
	Local,
	Remote
}
