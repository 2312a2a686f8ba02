using System;
using System.Collections;
using System.Collections.Generic;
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

	/// <summary>
	/// Each star system population votes for its politics, by score and head count; the best
	/// supported candidates (affinity and politics) make the result, their supports summing to one.
	/// </summary>
	protected static ElectionResult CountVotes(IEnumerable<Population> populations, int maxCandidates)
	{
		List<ElectionResult.CandidateData> candidates = new List<ElectionResult.CandidateData>();
		foreach (Population population in populations)
		{
			PopulationStarSystem populationStarSystem = population as PopulationStarSystem;
			if (populationStarSystem == null || populationStarSystem.ActivePolitics == null)
			{
				continue;
			}
			foreach (PopulationActivePolitics activePolitics in populationStarSystem.ActivePolitics)
			{
				float votes = activePolitics.Score * Math.Max(1, population.Count);
				if (activePolitics.Politics == null || votes <= 0f)
				{
					continue;
				}
				ElectionResult.CandidateData candidate = candidates.Find(match => match.Politics == activePolitics.Politics && match.Affinity == population.Affinity);
				if (candidate == null)
				{
					candidates.Add(new ElectionResult.CandidateData(population.Affinity, activePolitics.Politics, votes));
				}
				else
				{
					candidate.Support += votes;
				}
			}
		}
		candidates.Sort((left, right) => right.Support.CompareTo(left.Support));
		ElectionResult electionResult = new ElectionResult();
		for (int index = 0; index < candidates.Count && index < maxCandidates; index++)
		{
			electionResult.AddCandidate(candidates[index].Affinity, candidates[index].Politics, candidates[index].Support);
		}
		electionResult.NormalizeScores();
		return electionResult;
	}
}
