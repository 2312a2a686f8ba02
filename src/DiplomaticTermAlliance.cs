/// <summary>
/// The term by which two empires form an alliance.
/// </summary>
public class DiplomaticTermAlliance : DiplomaticTerm
{
	public DiplomaticTermAlliance(Empire empireWhichProposes, Empire empireWhichReceives, DiplomaticTerm.ApplicationMethod application) : base(empireWhichProposes, empireWhichReceives, application)
	{
	}
}
