// Stand-in for the play-data (analytics) service: nothing is sent anywhere; it keeps what it is told in memory.
using System.Collections.Generic;
using Cyrotor;

public class PrismGameService : IPrismGameService
{
	private readonly List<PrismDataType> notifiedDataTypes = new List<PrismDataType>();

	public string Outcome { get; private set; }

	public void Notify(PrismDataType dataType, object data, Encounter encounter)
	{
		this.notifiedDataTypes.Add(dataType);
	}

	public void OnHonorActionStarted(StaticString entityActionDefinitionName, int usages, int turnsSinceLastUse, int availableTurnsSinceLastUse)
	{
	}

	public void OnGameEnded(string outcome)
	{
		this.Outcome = outcome;
		Diagnostics.Log("Game ended: {0}.", outcome);
	}
}
