/// <summary>
/// How a ship module's status change is shown: plainly, or in one of the special ways.
/// </summary>
public enum GalaxyModuleStatusModifier
{
	None,
}
