/*
 * Extends the ship design order with the GUID of one ship. The GUID is packed as a 64-bit value
 * after all base design data and read back after base.Unpack, so the base layout must be consumed
 * first.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates a ship design and retrofits a ship to it.
/// </summary>
public class OrderCreateAndApplyShipDesign : OrderCreateShipDesign
{
	public static new StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateAndApplyShipDesign";

	public OrderCreateAndApplyShipDesign()
	{
	}

	/// <summary>
	/// model defaults to ShipDesign.ModelInvalid; the other design values go to the base
	/// constructor.
	/// </summary>
	public OrderCreateAndApplyShipDesign(int empireIndex, GameEntityGUID shipGUID, StaticString hullName, StaticString roleName, StaticString[] layout, uint model = ShipDesign.ModelInvalid)
		: base(empireIndex, hullName, roleName, layout, model)
	{
		this.ShipGUID = shipGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateAndApplyShipDesign.AuthenticationPath;
		}
	}

	public GameEntityGUID ShipGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ShipGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ShipGUID = reader.ReadUInt64();
	}
}
