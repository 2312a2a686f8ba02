using System;
using System.Collections;
using Cyrotor.Unity.Simulation;

/// <summary>
/// How one kind of election is run (for the senate, for the councils): it produces the election result.
/// </summary>
public abstract class ElectionProcess : IDisposable
{
	public ElectionResult ElectionResult { get; protected set; }

	/// <summary>
	/// Runs the election for the context; the population owner is the empire's interior department or a
	/// council's owner.
	/// </summary>
	public abstract IEnumerator StartElectionProcess(IElectionActionProvider electionActionProvider, SimulationObjectWrapper context, Empire empire, object populationOwner, IElectionResultInterpreter electionResultInterpreter, IRepresentativesOwner representativesOwner, IRandomSeedProvider randomSeedProvider, IMaxElectionCandidateProvider maxElectionCandidateProvider, Election election);

	public virtual void OverwriteElectionResult(ElectionResult electionResult)
	{
		this.ElectionResult = electionResult;
	}

	public virtual void Dispose()
	{
		this.ElectionResult = null;
	}
}
