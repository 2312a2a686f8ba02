/*
 * Requests removal of the ship design with a given GUID. Pack and Unpack carry only that GUID
 * after the base order's data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes a ship design from the empire's designs.
/// </summary>
public class OrderDeleteShipDesign : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderDeleteShipDesign";

	/// <summary>
	/// ShipDesignGUID stays at its default until it is set or unpacked.
	/// </summary>
	public OrderDeleteShipDesign()
	{
	}

	public OrderDeleteShipDesign(int empireIndex, GameEntityGUID shipDesignGUID)
		: base(empireIndex)
	{
		this.ShipDesignGUID = shipDesignGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderDeleteShipDesign.AuthenticationPath;
		}
	}

	public GameEntityGUID ShipDesignGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ShipDesignGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ShipDesignGUID = reader.ReadUInt64();
	}
}
