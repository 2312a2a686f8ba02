/// <summary>
/// Lifecycle states of a colonized star system; None is the enum's default value.
/// </summary>
public enum StarSystemState
{
	None,
	Colony,
	Outpost,
	Ghost,
	Lost
}
