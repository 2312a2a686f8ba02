/*
 * Requests a trading company subsidiary at a node position. Pack and Unpack carry the position and
 * the structure GUID, which neither constructor sets.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Founds a trading company subsidiary in the star system at a node; the preprocessor fixes its GUID.
/// </summary>
public class OrderCreateTradingCompanySubsidiary : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderCreateTradingCompanySubsidiary";

	public OrderCreateTradingCompanySubsidiary()
	{
	}

	public OrderCreateTradingCompanySubsidiary(int empireIndex, NodePosition nodePosition)
		: base(empireIndex)
	{
		this.TradingCompanyStructureNodePosition = nodePosition;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateTradingCompanySubsidiary.AuthenticationPath;
		}
	}

	public NodePosition TradingCompanyStructureNodePosition { get; set; }

	public GameEntityGUID TradingCompanyStructureGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The position is written before the GUID, and Unpack must read them in that order.
		// Otherwise the GUID would come from the wrong bytes.
		NodePosition.Serialize(writer, this.TradingCompanyStructureNodePosition);
		writer.Write((ulong)this.TradingCompanyStructureGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TradingCompanyStructureNodePosition = NodePosition.Deserialize(reader);
		this.TradingCompanyStructureGUID = reader.ReadUInt64();
	}
}
