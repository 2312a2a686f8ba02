/*
 * Requests a named fleet mission for one fleet, optionally aimed at target empires and target
 * entities. The shorter constructors supply empty target arrays and a zero mission GUID, then
 * chain to the full one. Pack writes each array as a count followed by 8-byte GUIDs, and Unpack
 * reads the same layout back, checking each count with ReadCount.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCreateFleetMission : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderCreateFleetMission";

	public override StaticString Path => AuthenticationPath;

	[Flow(Order.Control.ServerRead)]
	public StaticString FleetMissionName
	{
		get;
		private set;
	}

	[Flow(Order.Control.ServerRead)]
	public GameEntityGUID FleetGUID
	{
		get;
		private set;
	}

	[Flow(Order.Control.ServerRead)]
	public GameEntityGUID[] TargetEmpiresGUIDs
	{
		get;
		private set;
	}

	[Flow(Order.Control.ServerRead)]
	public GameEntityGUID[] TargetGUIDs
	{
		get;
		private set;
	}

	[Flow(Order.Control.Share)]
	public GameEntityGUID MissionGUID
	{
		get;
		set;
	}

	/// <summary>
	/// With no targets given, both arrays are empty rather than null; Pack reads their Length
	/// directly.
	/// </summary>
	public OrderCreateFleetMission(StaticString fleetMissionName, GameEntityGUID fleetGUID)
		: this(fleetMissionName, fleetGUID, new GameEntityGUID[0], new GameEntityGUID[0])
	{
	}

	/// <summary>
	/// MissionGUID starts as GameEntityGUID.Zero when it is not supplied.
	/// </summary>
	public OrderCreateFleetMission(StaticString fleetMissionName, GameEntityGUID fleetGUID, GameEntityGUID[] targetEmpiresGUIDs, GameEntityGUID[] targetGUIDs)
		: this(fleetMissionName, fleetGUID, targetEmpiresGUIDs, targetGUIDs, GameEntityGUID.Zero)
	{
	}

	public OrderCreateFleetMission(StaticString fleetMissionName, GameEntityGUID fleetGUID, GameEntityGUID[] targetEmpiresGUIDs, GameEntityGUID[] targetGUIDs, GameEntityGUID missionGUID)
	{
		FleetMissionName = fleetMissionName;
		FleetGUID = fleetGUID;
		TargetEmpiresGUIDs = targetEmpiresGUIDs;
		TargetGUIDs = targetGUIDs;
		MissionGUID = missionGUID;
	}

	/// <summary>
	/// The field order must match Unpack: mission name, fleet GUID, the two counted GUID arrays,
	/// then the mission GUID.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((string)FleetMissionName);
		writer.Write((ulong)FleetGUID);
		writer.Write(TargetEmpiresGUIDs.Length);
		for (int i = 0; i < TargetEmpiresGUIDs.Length; i++)
		{
			writer.Write((ulong)TargetEmpiresGUIDs[i]);
		}
		writer.Write(TargetGUIDs.Length);
		for (int j = 0; j < TargetGUIDs.Length; j++)
		{
			writer.Write((ulong)TargetGUIDs[j]);
		}
		writer.Write((ulong)MissionGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		FleetMissionName = reader.ReadString();
		FleetGUID = (GameEntityGUID)reader.ReadUInt64();
		// Each count is checked against 8 bytes per GUID before allocating; the same variable is
		// reused for the second array.
		int targetCount = ReadCount(reader, 8);
		TargetEmpiresGUIDs = new GameEntityGUID[targetCount];
		for (int i = 0; i < TargetEmpiresGUIDs.Length; i++)
		{
			TargetEmpiresGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
		targetCount = ReadCount(reader, 8);
		TargetGUIDs = new GameEntityGUID[targetCount];
		for (int j = 0; j < TargetGUIDs.Length; j++)
		{
			TargetGUIDs[j] = (GameEntityGUID)reader.ReadUInt64();
		}
		MissionGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	/// <summary>
	/// Rejects negative counts and, on a seekable stream, counts the remaining bytes cannot hold.
	/// For example, 16 bytes left at 8 per element allows at most 2.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / minElementSize))
		{
			throw new InvalidDataException("Invalid element count.");
		}
		return count;
	}
}
