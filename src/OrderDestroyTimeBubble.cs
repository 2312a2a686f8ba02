/*
 * Requests destroying a time bubble by GUID. Pack and Unpack carry only that GUID after the base
 * order's data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Destroys a time bubble.
/// </summary>
public class OrderDestroyTimeBubble : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderDestroyTimeBubble";

	/// <summary>
	/// TimeBubbleGUID stays at its default until it is set or unpacked.
	/// </summary>
	public OrderDestroyTimeBubble()
	{
	}

	public OrderDestroyTimeBubble(int empireIndex, GameEntityGUID timeBubbleGUID)
		: base(empireIndex)
	{
		this.TimeBubbleGUID = timeBubbleGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderDestroyTimeBubble.AuthenticationPath;
		}
	}

	public GameEntityGUID TimeBubbleGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.TimeBubbleGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TimeBubbleGUID = reader.ReadUInt64();
	}
}
