/*
 * Names a ship design definition to unlock, plus a design GUID that is the only property marked
 * with the GameServer flow. The constructor sets only the name. ShipDesignGUID is therefore packed
 * with whatever value it holds at that point, which is its default unless it was set through the
 * public setter.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderUnlockShipDesign : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderUnlockShipDesign";

	public override StaticString Path
	{
		get
		{
			return OrderUnlockShipDesign.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameServer)]
	public GameEntityGUID ShipDesignGUID { get; set; }

	[Flow(Order.Control.GameClient)]
	public StaticString ShipDesignDefinitionName { get; set; }

	public OrderUnlockShipDesign(int empireIndex, StaticString shipDesignDefinitionName) : base(empireIndex)
	{
		this.ShipDesignDefinitionName = shipDesignDefinitionName;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The GUID goes first and the name second; Unpack reads them in the same order.
		writer.Write(this.ShipDesignGUID);
		writer.Write(this.ShipDesignDefinitionName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ShipDesignGUID = reader.ReadUInt64();
		this.ShipDesignDefinitionName = reader.ReadString();
	}
}
