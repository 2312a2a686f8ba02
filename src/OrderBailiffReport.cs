/*
 * Order carrying a list of auction instructions for an empire. Each instruction packs itself, and
 * Unpack rebuilds the list through AuctionInstruction.Unpack in the written order.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Tells what the bailiff did for the empire (what was auctioned, what was saved and gained).
/// </summary>
public class OrderBailiffReport : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheTreasury/OrderBailiffReport";

	public OrderBailiffReport()
	{
	}

	public OrderBailiffReport(int empireIndex, List<AuctionInstruction> instructions)
		: base(empireIndex)
	{
		this.Instructions = instructions;
	}

	public override StaticString Path
	{
		get
		{
			return OrderBailiffReport.AuthenticationPath;
		}
	}

	public List<AuctionInstruction> Instructions { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null list is written as a count of 0, so it unpacks as an empty list rather than null.
		writer.Write(this.Instructions != null ? this.Instructions.Count : 0);
		for (int index = 0; this.Instructions != null && index < this.Instructions.Count; index++)
		{
			this.Instructions[index].Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// A new list is made on every unpack, so a list passed to the constructor is never changed
		// by later unpacking.
		this.Instructions = new List<AuctionInstruction>();
		int count = reader.ReadInt32();
		for (int index = 0; index < count; index++)
		{
			this.Instructions.Add(AuctionInstruction.Unpack(reader));
		}
	}
}
