/// <summary>
/// Tells a graphical player apart from a headless one.
/// </summary>
public enum PlayerType
{
	Graphical,
	Headless
}
