using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A council is elected by the populations of its owner (a star system, a mothership...); the
/// election reads the result once the process has run.
/// </summary>
public class CouncilElectionProcess : ElectionProcess
{
	public override IEnumerator StartElectionProcess(IElectionActionProvider electionActionProvider, SimulationObjectWrapper context, Empire empire, object populationOwner, IElectionResultInterpreter electionResultInterpreter, IRepresentativesOwner representativesOwner, IRandomSeedProvider randomSeedProvider, IMaxElectionCandidateProvider maxElectionCandidateProvider, Election election)
	{
		ICouncilOwner councilOwner = populationOwner as ICouncilOwner;
		IEnumerable<Population> populations = (councilOwner != null && councilOwner.PopulationsByAffinity != null) ? councilOwner.PopulationsByAffinity.Values : (IEnumerable<Population>)new Population[0];
		this.ElectionResult = ElectionProcess.CountVotes(populations, maxElectionCandidateProvider.MaxCandidates);
		yield break;
	}
}
