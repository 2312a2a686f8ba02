/*
 * Sale order for several ships at once that, unlike the single-item sale orders, derives from
 * Order directly and keeps per-ship arrays of prices, owner shares and UIDs. Pack writes the ship
 * GUIDs, the currency, the three arrays and then Force, with each array behind its own Int32
 * count. Unpack reads them back in that order, using ReadCount to bound each count before
 * allocating. Because every array has its own count, nothing in this code requires the price,
 * share and UID arrays to match the ship list in length.
 */
using System.IO;
using Cyrotor;

public class OrderSelloutTradableShips : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderSelloutTradableShips";

	[Order.Flow(Order.Control.Check)]
	public GameEntityGUID[] ShipsGUID
	{
		get;
		private set;
	}

	[Order.Flow(Order.Control.Check)]
	public StaticString CurrencyName
	{
		get;
		private set;
	}

	/// <summary>
	/// Public setters let these arrays be replaced after construction. They must stay non-null
	/// because Pack reads their Length.
	/// </summary>
	[Order.Flow(Order.Control.SetByServer)]
	public float[] Prices { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public float[] PriceSharesForOwner { get; set; }

	[Order.Flow(Order.Control.SetByServer)]
	public ulong[] UIDs { get; set; }

	[Order.Flow(Order.Control.Check)]
	public bool Force
	{
		get;
		private set;
	}

	public override StaticString Path => AuthenticationPath;

	public OrderSelloutTradableShips(int empireIndex, GameEntityGUID[] shipsGUID)
		: base(empireIndex)
	{
		ShipsGUID = shipsGUID;
		CurrencyName = DepartmentOfTheTreasury.Resources.EmpireMoney;
		// Empty arrays rather than null, so an order packed before prices are filled in writes
		// zero counts.
		Prices = new float[0];
		PriceSharesForOwner = new float[0];
		UIDs = new ulong[0];
	}

	public OrderSelloutTradableShips(int empireIndex, GameEntityGUID[] shipsGUID, bool force)
		: this(empireIndex, shipsGUID)
	{
		// The two-argument constructor leaves Force false.
		Force = force;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(ShipsGUID.Length);
		for (int i = 0; i < ShipsGUID.Length; i++)
		{
			writer.Write(ShipsGUID[i]);
		}
		writer.Write(CurrencyName);
		writer.Write(Prices.Length);
		for (int j = 0; j < Prices.Length; j++)
		{
			writer.Write(Prices[j]);
		}
		writer.Write(PriceSharesForOwner.Length);
		for (int k = 0; k < PriceSharesForOwner.Length; k++)
		{
			writer.Write(PriceSharesForOwner[k]);
		}
		writer.Write(UIDs.Length);
		for (int l = 0; l < UIDs.Length; l++)
		{
			writer.Write(UIDs[l]);
		}
		writer.Write(Force);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ShipsGUID = new GameEntityGUID[ReadCount(reader, 8)];
		for (int i = 0; i < ShipsGUID.Length; i++)
		{
			ShipsGUID[i] = reader.ReadUInt64();
		}
		CurrencyName = reader.ReadString();
		// Floats take 4 bytes each, so element size 4 is passed here; GUIDs and UIDs use 8.
		Prices = new float[ReadCount(reader, 4)];
		for (int j = 0; j < Prices.Length; j++)
		{
			Prices[j] = reader.ReadSingle();
		}
		PriceSharesForOwner = new float[ReadCount(reader, 4)];
		for (int k = 0; k < PriceSharesForOwner.Length; k++)
		{
			PriceSharesForOwner[k] = reader.ReadSingle();
		}
		UIDs = new ulong[ReadCount(reader, 8)];
		for (int l = 0; l < UIDs.Length; l++)
		{
			UIDs[l] = reader.ReadUInt64();
		}
		Force = reader.ReadBoolean();
	}

	/// <summary>
	/// A count that is negative, or on a seekable stream larger than the remaining bytes divided by
	/// elementSize, throws EndOfStreamException before any array is created. For example, with 12
	/// bytes left and size 4, at most 3 is accepted.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		if (count < 0 || (reader.BaseStream.CanSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / elementSize))
		{
			throw new EndOfStreamException();
		}
		return count;
	}
}
