using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Base for the encounter server phases; every entry into a phase is logged.
/// </summary>
public abstract class ServerEncounterState : FiniteState
{
	protected ServerEncounterState(ServerEncounter serverEncounter)
	{
		this.ServerEncounter = serverEncounter;
	}

	public ServerEncounter ServerEncounter { get; private set; }

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("ServerEncounter#{0} Entering {1}", new object[]
		{
			this.ServerEncounter.EncounterGUID,
			this.GetType()
		});
	}

	public override string ToString()
	{
		return this.GetType().ToString();
	}
}
