/*
 * Order naming one fleet of a given empire. The fleet GUID is serialized as an unsigned 64-bit
 * value after whatever the base order writes, and Unpack reads it back in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class OrderFinishDockingFleet : Order
{
	public OrderFinishDockingFleet(int empireIndex, GameEntityGUID fleetGUID) : base(empireIndex)
	{
		this.FleetGUID = fleetGUID;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderCreateFleet.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Server)]
	public GameEntityGUID FleetGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// GameEntityGUID is cast to ulong for the wire and cast back in Unpack, so both sides must
		// keep this single eight-byte field in this position.
		writer.Write((ulong)this.FleetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FleetGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return string.Format("{0}; FleetGUID:{1}", base.ToString(), this.FleetGUID);
	}

	public static Cyrotor.StaticString AuthenticationPath = "DepartmentOfDefense/OrderFinishDockingFleet";
}
