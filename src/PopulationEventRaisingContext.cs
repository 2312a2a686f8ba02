/// <summary>
/// Who a population event is raised for, who caused it, and what it is about.
/// </summary>
public class PopulationEventRaisingContext
{
	public PopulationEventRaisingContext(Empire empire, Empire instigator, object context)
	{
		this.Empire = empire;
		this.Instigator = instigator;
		this.Context = context;
	}

	public Empire Empire { get; private set; }

	public Empire Instigator { get; private set; }

	public object Context { get; private set; }
}
