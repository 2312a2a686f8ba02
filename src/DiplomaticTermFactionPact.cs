/// <summary>
/// The term by which two empires sign a faction pact.
/// </summary>
public class DiplomaticTermFactionPact : DiplomaticTerm
{
	public DiplomaticTermFactionPact(Empire empireWhichProposes, Empire empireWhichReceives, DiplomaticTerm.ApplicationMethod application) : base(empireWhichProposes, empireWhichReceives, application)
	{
	}
}
