/*
 * Empire event carrying a hero choice and the empire's DepartmentOfEducation, which is fetched
 * once from the empire at construction.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventHeroUnlockGaugeFilled : EmpireEvent
{
	public DepartmentOfEducation DepartmentOfEducation { get; private set; }
	public DepartmentOfEducation.HeroChoice Choice { get; private set; }

	public EventHeroUnlockGaugeFilled(Empire empire, DepartmentOfEducation.HeroChoice choice)
		: base(empire)
	{
		this.DepartmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
		this.Choice = choice;
	}
}
