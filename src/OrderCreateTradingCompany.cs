/*
 * Requests a trading company headquartered at a node position. The constructor sets only the
 * position, while the definition name, company GUID and headquarters GUID start at their defaults.
 * Pack and Unpack handle all four values in one fixed order after the base data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Founds a trading company with its headquarters in the star system at a node; the preprocessor picks
/// the definition and fixes the GUIDs.
/// </summary>
public class OrderCreateTradingCompany : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderCreateTradingCompany";

	public OrderCreateTradingCompany()
	{
	}

	public OrderCreateTradingCompany(int empireIndex, NodePosition headquartersNodePosition)
		: base(empireIndex)
	{
		this.TradingCompanyHeadquartersNodePosition = headquartersNodePosition;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateTradingCompany.AuthenticationPath;
		}
	}

	public NodePosition TradingCompanyHeadquartersNodePosition { get; set; }

	public StaticString TradingCompanyDefinitionName { get; set; }

	public GameEntityGUID TradingCompanyGUID { get; set; }

	public GameEntityGUID TradingCompanyHeadquartersGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// NodePosition has its own Serialize and Deserialize. These must use the same bytes so
		// that the fields after the position line up.
		NodePosition.Serialize(writer, this.TradingCompanyHeadquartersNodePosition);
		// A null definition name is written as an empty string.
		writer.Write((string)this.TradingCompanyDefinitionName ?? string.Empty);
		writer.Write((ulong)this.TradingCompanyGUID);
		writer.Write((ulong)this.TradingCompanyHeadquartersGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TradingCompanyHeadquartersNodePosition = NodePosition.Deserialize(reader);
		this.TradingCompanyDefinitionName = reader.ReadString();
		this.TradingCompanyGUID = reader.ReadUInt64();
		this.TradingCompanyHeadquartersGUID = reader.ReadUInt64();
	}
}
