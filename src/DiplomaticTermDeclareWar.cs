/// <summary>
/// The term by which the proposing empire declares war on the receiving one.
/// </summary>
public class DiplomaticTermDeclareWar : DiplomaticTerm
{
	public DiplomaticTermDeclareWar(Empire empireWhichProposes, Empire empireWhichReceives, DiplomaticTerm.ApplicationMethod application) : base(empireWhichProposes, empireWhichReceives, application)
	{
	}
}
