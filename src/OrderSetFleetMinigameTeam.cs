/*
 * Assigns a fleet to a named team within a minigame, packing the fleet GUID, the minigame GUID and
 * the team name after the base order fields.
 */
using System.IO;
using Cyrotor;

public class OrderSetFleetMinigameTeam : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderSetFleetMinigameTeam";

	[Order.Flow(Order.Control.Disabled)]
	public GameEntityGUID MinigameGUID { get; private set; }

	[Order.Flow(Order.Control.Disabled)]
	public GameEntityGUID FleetGUID { get; private set; }

	[Order.Flow(Order.Control.Disabled)]
	public StaticString TeamName { get; private set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// The fleet comes before the minigame in the parameters and on the wire, though the properties
	/// are declared in the other order. Pack and Unpack both put the fleet first, and a change to
	/// one must be mirrored in the other.
	/// </summary>
	public OrderSetFleetMinigameTeam(GameEntityGUID fleetGUID, GameEntityGUID minigameGUID, StaticString teamName)
	{
		FleetGUID = fleetGUID;
		MinigameGUID = minigameGUID;
		TeamName = teamName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(FleetGUID);
		writer.Write(MinigameGUID);
		writer.Write(TeamName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		FleetGUID = reader.ReadUInt64();
		MinigameGUID = reader.ReadUInt64();
		TeamName = reader.ReadString();
	}
}
