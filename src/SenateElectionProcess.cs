using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The senate is elected by the populations of all the empire's star systems; the result goes to
/// the server in an order, whose processing moves the election on.
/// </summary>
public class SenateElectionProcess : ElectionProcess
{
	public override IEnumerator StartElectionProcess(IElectionActionProvider electionActionProvider, SimulationObjectWrapper context, Empire empire, object populationOwner, IElectionResultInterpreter electionResultInterpreter, IRepresentativesOwner representativesOwner, IRandomSeedProvider randomSeedProvider, IMaxElectionCandidateProvider maxElectionCandidateProvider, Election election)
	{
		List<Population> populations = new List<Population>();
		DepartmentOfTheInterior departmentOfTheInterior = populationOwner as DepartmentOfTheInterior;
		if (departmentOfTheInterior != null)
		{
			foreach (ColonizedStarSystem colonizedStarSystem in departmentOfTheInterior.ColonizedStarSystems)
			{
				populations.AddRange(colonizedStarSystem.PopulationsByAffinity.Values);
			}
		}
		this.ElectionResult = ElectionProcess.CountVotes(populations, maxElectionCandidateProvider.MaxCandidates);
		Ticket ticket;
		empire.PlayerControllers.Client.PostOrder(new OrderApplySenateElectionResult(empire.Index, this.ElectionResult), out ticket, election.OnTicketRaised);
		yield break;
	}
}
