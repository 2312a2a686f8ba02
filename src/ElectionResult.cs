using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The outcome of an election: each candidate politics with the support it got. It travels in
/// orders, packed to and from a binary stream.
/// </summary>
public class ElectionResult : ICloneable
{
	public ElectionResult()
	{
		this.Candidates = new List<ElectionResult.CandidateData>();
	}

	public List<ElectionResult.CandidateData> Candidates { get; private set; }

	public int CandidatesCount
	{
		get
		{
			return this.Candidates.Count;
		}
	}

	/// <summary>
	/// Set when the supports could not be normalized (they summed to zero).
	/// </summary>
	public bool ScoreNormalizeFailed { get; set; }

	public void AddCandidate(StaticString affinity, PoliticsDefinition politics, float support)
	{
		this.Candidates.Add(new ElectionResult.CandidateData(affinity, politics, support));
	}

	/// <summary>
	/// Scales the supports so that they sum to one.
	/// </summary>
	public void NormalizeScores()
	{
		float total = 0f;
		for (int index = 0; index < this.Candidates.Count; index++)
		{
			total += this.Candidates[index].Support;
		}
		this.ScoreNormalizeFailed = total <= 0f;
		if (this.ScoreNormalizeFailed)
		{
			return;
		}
		for (int index = 0; index < this.Candidates.Count; index++)
		{
			this.Candidates[index].Support /= total;
		}
	}

	public object Clone()
	{
		ElectionResult clone = new ElectionResult();
		clone.ScoreNormalizeFailed = this.ScoreNormalizeFailed;
		for (int index = 0; index < this.Candidates.Count; index++)
		{
			ElectionResult.CandidateData candidate = this.Candidates[index];
			clone.Candidates.Add(new ElectionResult.CandidateData(candidate.Affinity, candidate.Politics, candidate.Support));
		}
		return clone;
	}

	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.ScoreNormalizeFailed);
		writer.Write(this.Candidates.Count);
		for (int index = 0; index < this.Candidates.Count; index++)
		{
			ElectionResult.CandidateData candidate = this.Candidates[index];
			writer.Write((candidate.Affinity != null) ? candidate.Affinity.ToString() : string.Empty);
			writer.Write((candidate.Politics != null && candidate.Politics.Name != null) ? candidate.Politics.Name.ToString() : string.Empty);
			writer.Write(candidate.Support);
		}
	}

	/// <summary>
	/// Reads what Pack wrote; politics are found again in their database by name.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		this.Candidates.Clear();
		this.ScoreNormalizeFailed = reader.ReadBoolean();
		int count = reader.ReadInt32();
		IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
		for (int index = 0; index < count; index++)
		{
			StaticString affinity = new StaticString(reader.ReadString());
			string politicsName = reader.ReadString();
			float support = reader.ReadSingle();
			PoliticsDefinition politics = null;
			if (database != null && !string.IsNullOrEmpty(politicsName))
			{
				database.TryGetValue(new StaticString(politicsName), out politics);
			}
			this.Candidates.Add(new ElectionResult.CandidateData(affinity, politics, support));
		}
	}

	public class CandidateData
	{
		public CandidateData(StaticString affinity, PoliticsDefinition politics, float support)
		{
			this.Affinity = affinity;
			this.Politics = politics;
			this.Support = support;
		}

		public StaticString Affinity { get; private set; }

		public PoliticsDefinition Politics { get; private set; }

		public float Support { get; set; }
	}
}
