/*
 * Carries, for one empire, a list of council election results, each pairing a star system GUID
 * with an ElectionResult. The outer order writes the result count and then asks each entry to pack
 * itself; each entry writes its GUID and hands the rest to ElectionResult. Unpack mirrors this by
 * creating an empty entry, letting it read its own bytes and appending it to the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;

public class OrderApplyCouncilsElectionResult : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderApplyCouncilsElectionResult";

	public OrderApplyCouncilsElectionResult(int empireIndex, List<OrderApplyCouncilsElectionResult.CouncilElectionResult> councilElectionResults) : base(empireIndex)
	{
		this.CouncilElectionResults = councilElectionResults;
	}

	public override StaticString Path
	{
		get
		{
			return OrderApplyCouncilsElectionResult.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public List<OrderApplyCouncilsElectionResult.CouncilElectionResult> CouncilElectionResults { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// CouncilElectionResults must not be null here; an empty list writes only a zero count.
		writer.Write(this.CouncilElectionResults.Count);
		for (int i = 0; i < this.CouncilElectionResults.Count; i++)
		{
			this.CouncilElectionResults[i].Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int electionResultCount = reader.ReadInt32();
		// A fresh list replaces any existing one, so unpacking never appends to earlier results.
		this.CouncilElectionResults = new List<OrderApplyCouncilsElectionResult.CouncilElectionResult>();
		for (int i = 0; i < electionResultCount; i++)
		{
			OrderApplyCouncilsElectionResult.CouncilElectionResult councilElectionResult = new OrderApplyCouncilsElectionResult.CouncilElectionResult();
			councilElectionResult.Unpack(reader);
			this.CouncilElectionResults.Add(councilElectionResult);
		}
	}

	public class CouncilElectionResult
	{
		public GameEntityGUID StarSystemGUID { get; private set; }

		public ElectionResult ElectionResult { get; private set; }

		/// <summary>
		/// Unpack uses this parameterless constructor and then fills the properties through their
		/// private setters.
		/// </summary>
		public CouncilElectionResult()
		{
		}

		public CouncilElectionResult(GameEntityGUID starSystemGUID, ElectionResult electionResult)
		{
			this.StarSystemGUID = starSystemGUID;
			this.ElectionResult = electionResult;
		}

		public void Pack(BinaryWriter writer)
		{
			writer.Write(this.StarSystemGUID);
			this.ElectionResult.Pack(writer);
		}

		public void Unpack(BinaryReader reader)
		{
			this.StarSystemGUID = reader.ReadUInt64();
			// A new ElectionResult is created before reading, so each unpacked entry gets its own
			// result object.
			this.ElectionResult = new ElectionResult();
			this.ElectionResult.Unpack(reader);
		}
	}
}
