/// <summary>
/// The term by which an empire joins the alliance of the other empire.
/// </summary>
public class DiplomaticTermAlliance_JoinAlliance : DiplomaticTerm
{
	public DiplomaticTermAlliance_JoinAlliance(Empire empireWhichProposes, Empire empireWhichReceives, DiplomaticTerm.ApplicationMethod application) : base(empireWhichProposes, empireWhichReceives, application)
	{
	}
}
