/// <summary>
/// The government a senate has now, with the next one when this is an anarchy.
/// </summary>
public class ActiveGovernment
{
	public ActiveGovernment(GovernmentDefinition definition, GovernmentDefinition nextGovernmentDefinition, int remainingTurns)
	{
		this.Definition = definition;
		this.NextGovernmentDefinition = nextGovernmentDefinition;
		this.RemainingTurns = remainingTurns;
	}

	public GovernmentDefinition Definition { get; private set; }

	public GovernmentDefinition NextGovernmentDefinition { get; private set; }

	public int RemainingTurns { get; set; }
}
