/*
 * Carries the GUID of the mothership to wreck and the GUID of the wreck. Both are packed in that
 * order as raw 64-bit values after the base order's data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Turns a mothership into a wreck; the server picks the wreck's GUID in the preprocessor.
/// </summary>
public class OrderWreckMothership : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderWreckMothership";

	public OrderWreckMothership(int empireIndex, Mothership mothership) : base(empireIndex)
	{
		// Only the mothership's GUID is kept, so the order holds no reference to the entity
		// itself.
		this.MothershipGUID = mothership.GUID;
		// The wreck GUID stays at GameEntityGUID.Zero until something sets it; nothing in this
		// class assigns it apart from Unpack.
		this.WreckedMothershipGUID = GameEntityGUID.Zero;
	}

	public override StaticString Path
	{
		get
		{
			return OrderWreckMothership.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Any)]
	public GameEntityGUID MothershipGUID { get; private set; }

	[Order.Flow(Order.Control.SetByServer)]
	public GameEntityGUID WreckedMothershipGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.MothershipGUID);
		writer.Write((ulong)this.WreckedMothershipGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.MothershipGUID = reader.ReadUInt64();
		this.WreckedMothershipGUID = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return string.Format("{0}; Mothership:{1}, Wreck:{2}", base.ToString(), this.MothershipGUID, this.WreckedMothershipGUID);
	}
}
