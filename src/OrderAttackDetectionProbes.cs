/*
 * Order naming a fleet and the detection probes it is to attack. It is packed as the fleet GUID, a
 * probe count and each probe GUID, and Unpack reads them back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Makes a fleet destroy detection probes.
/// </summary>
public class OrderAttackDetectionProbes : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIntelligence/OrderAttackDetectionProbes";

	public OrderAttackDetectionProbes()
	{
	}

	public OrderAttackDetectionProbes(int empireIndex, GameEntityGUID fleetGUID, GameEntityGUID[] detectionProbeGUIDs)
		: base(empireIndex)
	{
		this.FleetGUID = fleetGUID;
		this.DetectionProbeGUIDs = detectionProbeGUIDs;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAttackDetectionProbes.AuthenticationPath;
		}
	}

	public GameEntityGUID FleetGUID { get; set; }

	public GameEntityGUID[] DetectionProbeGUIDs { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.FleetGUID);
		// Unlike the orders that use -1, a null array is written as a count of 0, so it always
		// unpacks as an empty array and never as null.
		writer.Write(this.DetectionProbeGUIDs != null ? this.DetectionProbeGUIDs.Length : 0);
		for (int index = 0; this.DetectionProbeGUIDs != null && index < this.DetectionProbeGUIDs.Length; index++)
		{
			writer.Write((ulong)this.DetectionProbeGUIDs[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FleetGUID = reader.ReadUInt64();
		// The array is sized from the count just read, and the loop then fills it in the order the
		// GUIDs were written.
		this.DetectionProbeGUIDs = new GameEntityGUID[reader.ReadInt32()];
		for (int index = 0; index < this.DetectionProbeGUIDs.Length; index++)
		{
			this.DetectionProbeGUIDs[index] = reader.ReadUInt64();
		}
	}
}
