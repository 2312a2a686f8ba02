/// <summary>
/// What a hero is assigned to: a fleet or a star system.
/// </summary>
public class HeroRole
{
	public HeroRole(IHeroAssignation assignation)
	{
		this.Assignation = assignation;
	}

	public IHeroAssignation Assignation { get; private set; }
}
