/*
 * Groups the auctions of one bailiff pass, read from XML where each element name picks the auction
 * class, and passes post-load checks on to them. It also reads a Loop flag from an attribute.
 */
using System;
using System.Xml.Serialization;

public class BailiffPass
{
    public BailiffPass()
    {
    }

    /// <summary>
    /// Elements with these names are collected in document order into one array; for example,
    /// Auction_Law followed by Auction_Ship gives a law auction and then a ship auction.
    /// </summary>
    [XmlElement(Type = typeof(BailiffAuction_Hero), ElementName = "Auction_Hero"),
     XmlElement(Type = typeof(BailiffAuction_Improvement), ElementName = "Auction_Improvement"),
     XmlElement(Type = typeof(BailiffAuction_Law), ElementName = "Auction_Law"),
     XmlElement(Type = typeof(BailiffAuction_Resource), ElementName = "Auction_Resource"),
     XmlElement(Type = typeof(BailiffAuction_Ship), ElementName = "Auction_Ship"),
     XmlElement(Type = typeof(BailiffAuction_TimeBubble), ElementName = "Auction_TimeBubble"),
     XmlElement(Type = typeof(BailiffAuction_FactionPact), ElementName = "Auction_FactionPact"),
     XmlElement(Type = typeof(BailiffAuction_HackingProgram), ElementName = "Auction_HackingProgram"),
     XmlElement(Type = typeof(BailiffAuction_HackingBeacon), ElementName = "Auction_HackingBeacon"),
     ]
    public IBailiffAuction[] Auctions { get; private set; }

    public void PostDeserialization(BailiffDefinition bailiffDefinition)
    {
        if (this.Auctions == null)
        {
            // A pass with no auction elements leaves Auctions null, so this logs the problem and
            // returns before the loop would read the array.
            Data.LogError("{0} in BailiffDefinition '{1}' has no auctions.", this.GetType(), bailiffDefinition.Name);
            return;
        }

        for (int i = 0; i < this.Auctions.Length; i++)
        {
            this.Auctions[i].PostDeserialization(bailiffDefinition);
        }
    }

    [XmlAttribute]
    public bool Loop
    {
        get;
        private set;
    }
}
