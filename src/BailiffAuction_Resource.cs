/*
 * Declares an auction tied to one resource type. Both the type and a cap, given as a percentage of
 * stock, are read from XML attributes, the cap from one named MaxPercentage.
 */
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class BailiffAuction_Resource : BailiffAuction<AuctionItem_Resource>
{
    [XmlAttribute]
    public ResourceDefinition.Type Type
    {
        get;
        private set;
    }
    [XmlAttribute("MaxPercentage")]
    public float MaximumPercentageOfStock
    {
        get;
        private set;
    }
    public BailiffAuction_Resource()
    {
    }
    protected override Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, AuctionItem_Resource auctionItem, ref List<AuctionInstruction> instructions)
    {
        return null;
    }
}
