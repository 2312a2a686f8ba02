/*
 * Order carrying an entity action id set at construction and a fleet GUID assigned afterwards
 * through its public setter. Both travel as two consecutive unsigned 64-bit values after the base
 * fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class OrderFixReclaimMothershipFleetAction : Order
{
	public OrderFixReclaimMothershipFleetAction(int empireIndex, ulong entityActionId) : base(empireIndex)
	{
		this.EntityActionId = entityActionId;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderFixReclaimMothershipFleetAction.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Server)]
	public ulong EntityActionId { get; set; }

	/// <summary>
	/// The constructor does not set FleetGUID, so Pack writes its default value until something
	/// assigns it.
	/// </summary>
	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID FleetGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Id first, then fleet GUID; Unpack reads them in the same order, so swapping these lines
		// would swap the two values on the receiving side.
		writer.Write(this.EntityActionId);
		writer.Write((ulong)this.FleetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EntityActionId = reader.ReadUInt64();
		this.FleetGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public static Cyrotor.StaticString AuthenticationPath = "DepartmentOfLabour/OrderFixReclaimMothershipFleetAction";
}
