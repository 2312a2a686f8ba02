/// <summary>
/// The term by which an empire demands a technology from the other empire.
/// </summary>
public class DiplomaticTermTechnologyExchangeDemand : DiplomaticTerm
{
	public DiplomaticTermTechnologyExchangeDemand(Empire empireWhichProposes, Empire empireWhichReceives, DiplomaticTerm.ApplicationMethod application, TechnologyDefinition technologyDefinition) : base(empireWhichProposes, empireWhichReceives, application)
	{
		this.TechnologyDefinition = technologyDefinition;
	}

	public TechnologyDefinition TechnologyDefinition { get; private set; }
}
