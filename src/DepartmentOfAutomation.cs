/// <summary>
/// The department a minor empire runs without a player: it has no state of its own yet.
/// </summary>
public class DepartmentOfAutomation : Agency
{
	public DepartmentOfAutomation(Empire owner) : base(owner)
	{
	}
}
