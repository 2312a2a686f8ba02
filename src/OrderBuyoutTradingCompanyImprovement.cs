/*
 * Requests that an empire buy out an improvement on a trading company, named by definition. The
 * order carries the company GUID, the definition name and an array of resource stocks, each a
 * property name with an amount. Pack writes the GUID and the name, then a count followed by
 * name/amount pairs. Unpack reads the same sequence, bounding the count through ReadCount before
 * it allocates.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

public class OrderBuyoutTradingCompanyImprovement : Order
{
    /// <summary>
    /// Pack writes the definition name as a raw string, and BinaryWriter throws on a null string,
    /// so the name must be non-null by packing time.
    /// </summary>
    public OrderBuyoutTradingCompanyImprovement(int empireIndex, GameEntityGUID tradingCompanyGuid, string tradingCompanyImprovementDefinitionName)
        : base(empireIndex)
    {
        this.TradingCompanyGUID = tradingCompanyGuid;
        this.TradingCompanyImprovementDefinitionName = tradingCompanyImprovementDefinitionName;
    }

    public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderBuyoutTradingCompanyImprovement";

    public override StaticString Path { get { return AuthenticationPath; } }

    /// <summary>
    /// Not set by any constructor, so it stays null until assigned; Pack handles that case.
    /// </summary>
    [Order.Flow(Order.Control.Always)]
    public ConstructionResourceStock[] ResourceStocks { get; set; }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID TradingCompanyGUID { get; protected set; }

    [Order.Flow(Order.Control.Server)]
    public string TradingCompanyImprovementDefinitionName { get; protected set; }

    /// <summary>
    /// Casts the raw ulong to GameEntityGUID and forwards to the public constructor.
    /// </summary>
    private OrderBuyoutTradingCompanyImprovement(int empireIndex, ulong tradingCompanyGuid, string tradingCompanyImprovementDefinitionName)
        : this(empireIndex, (GameEntityGUID)tradingCompanyGuid, tradingCompanyImprovementDefinitionName)
    {
    }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((UInt64)this.TradingCompanyGUID);
        writer.Write(this.TradingCompanyImprovementDefinitionName);

        // A null array is written as a zero count. After a round trip the receiver therefore holds
        // an empty array rather than null.
        if (this.ResourceStocks == null)
        {
            writer.Write(0);
        }
        else
        {
            writer.Write(this.ResourceStocks.Length);
            for (int i = 0; i < this.ResourceStocks.Length; i++)
            {
                writer.Write((string)this.ResourceStocks[i].PropertyName);
                writer.Write(this.ResourceStocks[i].Stock);
            }
        }
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.TradingCompanyGUID = reader.ReadUInt64();
        this.TradingCompanyImprovementDefinitionName = reader.ReadString();

        // Each element needs at least 5 bytes: one for the string's length prefix and four for the
        // float. For example, a count of 4 requires 20 unread bytes on a seekable stream.
        int length = ReadCount(reader, 1 + sizeof(float));
        this.ResourceStocks = new ConstructionResourceStock[length];
        for (int i = 0; i < this.ResourceStocks.Length; i++)
        {
            string propertyName = reader.ReadString();
            float stock = reader.ReadSingle();
            this.ResourceStocks[i] = new ConstructionResourceStock(propertyName, stock);
        }
    }

    /// <summary>
    /// A negative count throws InvalidDataException. On a seekable stream, count times
    /// minimumElementSize is computed as a long and must not exceed the remaining bytes, or
    /// EndOfStreamException is thrown. Non-seekable streams skip the size check.
    /// </summary>
    private static int ReadCount(BinaryReader reader, int minimumElementSize)
    {
        int count = reader.ReadInt32();
        if (count < 0)
        {
            throw new InvalidDataException("Negative element count: " + count);
        }
        Stream stream = reader.BaseStream;
        if (stream.CanSeek && (long)count * minimumElementSize > stream.Length - stream.Position)
        {
            throw new EndOfStreamException("Element count exceeds remaining data: " + count);
        }
        return count;
    }
}
