/*
 * Keeps the representatives of one owner, rebuilds them from election results, and answers the
 * queries an election process makes: seed, candidate cap and result validity. ParseElectionResult
 * clears the list and, for a valid result, adds one representative per candidate in order. After a
 * load, OnLoad must run to restore Owner and let each representative rebind itself. Release
 * disposes the representatives and drops every reference.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Collections;
using System.Collections.Generic;

public class Council : ISerializable, IElectionResultInterpreter, IRepresentativesOwner, IRandomSeedProvider, IMaxElectionCandidateProvider
{
	private IPositioningService positioningService;
	/// <summary>
	/// Public because Election clears it directly for frozen councils; Representatives returns this
	/// same list, not a copy.
	/// </summary>
	public List<Representative> representatives = new List<Representative>();
	public Council(ICouncilOwner owner)
	{
		this.Owner = owner;
	}
	/// <summary>
	/// Leaves Owner null until OnLoad assigns it.
	/// </summary>
	protected Council()
	{
	}
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Representatives are the only saved data, and the list is replaced by whatever the
		// serializer returns.
		this.representatives = serializer.SerializeElement<Representative>("Representatives", this.representatives, "Representative");
	}
	public IEnumerable<Representative> Representatives
	{
		get
		{
			return this.representatives;
		}
	}
	public ICouncilOwner Owner
	{
		get;
		internal set;
	}
	public int RandomSeed
	{
		get
		{
			// Derived from the owner's GUID, so Owner must be set.
			return this.Owner.GUID.ToInt32(null);
		}
	}
	public int MaxCandidates
	{
		get
		{
			// Equal to the owner's population count, e.g. a population of 4 gives 4.
			return this.Owner.PopulationCount;
		}
	}
	public int RepresentativesCount
	{
		get
		{
			return this.representatives.Count;
		}
	}
	public IPositioningService PositioningService
	{
		get
		{
			if (this.positioningService == null)
			{
				this.positioningService = Services.GetService<IPositioningService>();
			}
			return this.positioningService;
		}
	}
	/// <summary>
	/// The first problem found decides the code: a null list, then the first null entry or null
	/// politics. An empty list is Valid.
	/// </summary>
	public Senate.ElectionResultCode IsElectionResultValid(ElectionResult electionResult)
	{
		if (electionResult.Candidates == null)
		{
			return Senate.ElectionResultCode.NullCandidates;
		}
		for (int i = 0; i < electionResult.Candidates.Count; i++)
		{
			ElectionResult.CandidateData candidateData = electionResult.Candidates[i];
			if (candidateData == null)
			{
				return Senate.ElectionResultCode.NullCandidateData;
			}
			if (candidateData.Politics == null)
			{
				return Senate.ElectionResultCode.NullPolitics;
			}
		}
		return Senate.ElectionResultCode.Valid;
	}
	public void OnLoad(ICouncilOwner owner)
	{
		this.Owner = owner;
		for (int i = 0; i < this.representatives.Count; i++)
		{
			this.representatives[i].OnLoad();
		}
	}
	public void ParseElectionResult(ElectionResult electionResult, bool overwrite)
	{
		// With overwrite false the list is left untouched.
		if (!overwrite)
		{
			return;
		}
		// Clearing comes before validation, so an invalid result leaves the council empty.
		this.representatives.Clear();
		if (this.IsElectionResultValid(electionResult) != Senate.ElectionResultCode.Valid)
		{
			return;
		}
		for (int i = 0; i < electionResult.Candidates.Count; i++)
		{
			ElectionResult.CandidateData candidateData = electionResult.Candidates[i];
			Representative item = new Representative(this, candidateData.Affinity, candidateData.Politics);
			this.representatives.Add(item);
		}
	}
	public void AddFakeRepresentatives(PoliticsDefinition politics, StaticString affinity, int count)
	{
		// Appends to the existing members; a count of zero or less adds none.
		for (int i = 0; i < count; i++)
		{
			Representative item = new Representative(this, affinity, politics);
			this.representatives.Add(item);
		}
	}
	public Dictionary<StaticString, int> GetRepresentativeCountByPolitics()
	{
		Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
		for (int i = 0; i < this.representatives.Count; i++)
		{
			Representative representative = this.representatives[i];
			// Counts by politics name, e.g. members A, A, B give {A: 2, B: 1}, and no members give
			// an empty dictionary.
			if (!dictionary.ContainsKey(representative.Politics.Name))
			{
				dictionary[representative.Politics.Name] = 0;
			}
			dictionary[representative.Politics.Name]++;
		}
		return dictionary;
	}
	public bool IsFrozen()
	{
		// Only an owner with a valid node position whose node exists and is locked counts as
		// frozen; any other owner never does.
		INodePositionProvider nodePositionProvider = this.Owner as INodePositionProvider;
		if (nodePositionProvider != null && nodePositionProvider.NodePosition.IsValid)
		{
			GameNode gameNode = this.PositioningService.GetGameNode(nodePositionProvider.NodePosition);
			if (gameNode != null && gameNode.IsLocked)
			{
				return true;
			}
		}
		return false;
	}
	public void Release()
	{
		if (this.representatives != null)
		{
			for (int i = 0; i < this.representatives.Count; i++)
			{
				this.representatives[i].Dispose();
			}
			this.representatives.Clear();
		}
		// Owner is null afterwards, so RandomSeed and MaxCandidates can no longer be read.
		this.Owner = null;
		this.positioningService = null;
	}
}
