/*
 * Order carrying an election result for an empire. Pack writes a presence flag before the result,
 * and Unpack reads that flag first, so a null result survives the round trip as null; otherwise
 * the result packs and unpacks itself.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Seats the senate an election gave an empire.
/// </summary>
public class OrderApplySenateElectionResult : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderApplySenateElectionResult";

	public OrderApplySenateElectionResult(int empireIndex, ElectionResult electionResult) : base(empireIndex)
	{
		this.ElectionResult = electionResult;
	}

	public override StaticString Path
	{
		get
		{
			return OrderApplySenateElectionResult.AuthenticationPath;
		}
	}

	public ElectionResult ElectionResult { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ElectionResult != null);
		if (this.ElectionResult != null)
		{
			this.ElectionResult.Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Reset first, so that when the flag is false no earlier result is kept.
		this.ElectionResult = null;
		if (reader.ReadBoolean())
		{
			this.ElectionResult = new ElectionResult();
			this.ElectionResult.Unpack(reader);
		}
	}
}
