/*
 * Pairs a colonized star system GUID with a target state for one empire, serialized after the base
 * data as a 64-bit GUID followed by the state's integer value.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Turns a colonized star system into another state (colony, outpost, ghost, lost).
/// </summary>
public class OrderChangeStarSystemState : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderChangeStarSystemState";

	public OrderChangeStarSystemState()
	{
	}

	public OrderChangeStarSystemState(int empireIndex, GameEntityGUID colonizedStarSystemGUID, StarSystemState starSystemState)
		: base(empireIndex)
	{
		this.ColonizedStarSystemGUID = colonizedStarSystemGUID;
		this.StarSystemState = starSystemState;
	}

	public override StaticString Path
	{
		get
		{
			return OrderChangeStarSystemState.AuthenticationPath;
		}
	}

	public GameEntityGUID ColonizedStarSystemGUID { get; set; }

	public StarSystemState StarSystemState { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ColonizedStarSystemGUID);
		writer.Write((int)this.StarSystemState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ColonizedStarSystemGUID = reader.ReadUInt64();
		// The cast accepts any integer, so a value outside the enum's members arrives as an
		// undefined state without error; both ends must share the same enum numbering.
		this.StarSystemState = (StarSystemState)reader.ReadInt32();
	}
}
