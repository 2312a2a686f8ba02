/// <summary>
/// Kinds of game timer; None, the first member, is the default.
/// </summary>
public enum GameTimerType
{
	None,
	LastPlayer,
	Overtime
}
