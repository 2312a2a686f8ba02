/*
 * Carries a trading company GUID and its new name for one empire. They are written after the base
 * data as a 64-bit value and then a length-prefixed string, and read back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Gives a trading company a new name.
/// </summary>
public class OrderChangeTradingCompanyName : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderChangeTradingCompanyName";

	public OrderChangeTradingCompanyName()
	{
	}

	public OrderChangeTradingCompanyName(int empireIndex, GameEntityGUID tradingCompanyGUID, string tradingCompanyName)
		: base(empireIndex)
	{
		this.TradingCompanyGUID = tradingCompanyGUID;
		this.TradingCompanyName = tradingCompanyName;
	}

	public override StaticString Path
	{
		get
		{
			return OrderChangeTradingCompanyName.AuthenticationPath;
		}
	}

	public GameEntityGUID TradingCompanyGUID { get; set; }

	public string TradingCompanyName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.TradingCompanyGUID);
		// A null name is sent as empty because the writer throws on null, so the receiver sees an
		// empty string and never null.
		writer.Write(this.TradingCompanyName ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TradingCompanyGUID = reader.ReadUInt64();
		this.TradingCompanyName = reader.ReadString();
	}
}
