/*
 * Requests that an empire buy a quantity of a tradable item, paid in a named currency and
 * optionally tied to a node position. The constructors chain into the four-argument one, which
 * sets NodePosition to Invalid; the others override it afterwards. Price, owner share and
 * generated GUID are public settable fields that are packed along with the request data. Pack and
 * Unpack must keep the same sequence, ending with NodePosition's own Serialize/Deserialize pair.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

public class OrderBuyoutTradable : Order
{
    public OrderBuyoutTradable(int empireIndex, ulong tradableUID, int quantity, StaticString currencyName, NodePosition nodePosition)
        : this(empireIndex, tradableUID, quantity, currencyName)
    {
        this.NodePosition = nodePosition;
    }

    /// <summary>
    /// Every other constructor runs this one first, so NodePosition is Invalid unless a caller
    /// supplies one afterwards.
    /// </summary>
    public OrderBuyoutTradable(int empireIndex, ulong tradableUID, int quantity, StaticString currencyName)
        : base(empireIndex)
    {
        this.Quantity = quantity;
        this.TradableUID = tradableUID;
        this.CurrencyName = currencyName;
        this.NodePosition = global::NodePosition.Invalid;
    }

    /// <summary>
    /// Treats a node index of -1 as no position. For example, -1 gives NodePosition.Invalid and 7
    /// gives new NodePosition(7).
    /// </summary>
    private OrderBuyoutTradable(int empireIndex, ulong tradableUID, int quantity, string currencyName, int nodeIndex)
        : this(empireIndex, tradableUID, quantity, (StaticString)currencyName)
    {
        this.NodePosition = nodeIndex == -1 ? global::NodePosition.Invalid : new NodePosition(nodeIndex);
    }

    private OrderBuyoutTradable(int empireIndex, ulong tradableUID, int quantity, string currencyName)
        : this(empireIndex, tradableUID, quantity, (StaticString)currencyName)
    {
    }

    public static StaticString AuthenticationPath = "DepartmentOfCommerce/OrderBuyoutTradable";

    public override StaticString Path { get { return AuthenticationPath; } }

    [Order.Flow(Order.Control.Always)]
    public float Price { get; set; }

    [Order.Flow(Order.Control.Always)]
    public float PriceShareForOwner { get; set; }

    /// <summary>
    /// The setter is protected, so subclasses can change the quantity after construction.
    /// </summary>
    [Order.Flow(Order.Control.Server)]
    public int Quantity { get; protected set; }

    [Order.Flow(Order.Control.Server)]
    public ulong TradableUID { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public StaticString CurrencyName { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public NodePosition NodePosition { get; private set; }

    [Order.Flow(Order.Control.Always)]
    public GameEntityGUID GeneratedGUID { get; set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // Fields go out as price, owner share, quantity, tradable UID, currency, generated GUID
        // and node position. Unpack reads them back in exactly that sequence.
        writer.Write(this.Price);
        writer.Write(this.PriceShareForOwner);
        writer.Write(this.Quantity);
        writer.Write(this.TradableUID);
        writer.Write((string)this.CurrencyName);
        writer.Write((UInt64)this.GeneratedGUID);
        // NodePosition encodes itself, so this part of the byte layout is set by
        // NodePosition.Serialize and must match NodePosition.Deserialize.
        global::NodePosition.Serialize(writer, this.NodePosition);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.Price = reader.ReadSingle();
        this.PriceShareForOwner = reader.ReadSingle();
        this.Quantity = reader.ReadInt32();
        this.TradableUID = reader.ReadUInt64();
        this.CurrencyName = reader.ReadString();
        this.GeneratedGUID = reader.ReadUInt64();
        this.NodePosition = global::NodePosition.Deserialize(reader);
    }
}
