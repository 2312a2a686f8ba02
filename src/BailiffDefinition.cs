/*
 * Describes one bailiff loaded from data: the property and resource it is tied to, whether to
 * check for something to sell, and an ordered list of passes that hold auctions. After loading,
 * PostDeserialization checks the definition and hands it to every pass, and each pass hands it on
 * to each of its auctions. HasAnythingToSell asks the auctions, pass by pass, whether any of them
 * has an item for the empire.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class BailiffDefinition : DatatableElement
{
    public BailiffDefinition()
    {
    }

    [XmlIgnore]
    public StaticString PropertyName { get; private set; }

    [XmlIgnore]
    public StaticString ResourceName { get; private set; }

    /// <summary>
    /// XML reads and writes this string, and the getter and setter convert it to and from the
    /// StaticString in PropertyName.
    /// </summary>
    [XmlAttribute(Type = typeof(string), AttributeName = "Property")]
    public string XmlSerializablePropertyName
    {
        get { return this.PropertyName; }
        private set { this.PropertyName = value; }
    }

    [XmlAttribute(Type = typeof(bool), AttributeName = "CheckIfAnythingToSell"), DefaultValue(false)]
    public bool CheckIfAnythingToSell
    {
        get;
        private set;
    }
    [XmlAttribute(Type = typeof(string), AttributeName = "Resource")]
    public string XmlSerializableResourceName
    {
        get { return this.ResourceName; }
        private set { this.ResourceName = value; }
    }

    [XmlElement(Type = typeof(BailiffPass), ElementName = "Pass")]
    public BailiffPass[] Passes { get; private set; }

    public bool HasAnythingToSell(Empire empire)
    {
        bool result = false;
        // The outer loop condition stops at the first pass with an auction that has items, and the
        // inner break stops scanning that pass. For example, with passes [A, B] and [C], a true
        // answer from B means C is never asked.
        for (int index = 0; index < this.Passes.Length && result == false; index += 1)
        {
            var pass = this.Passes[index];
            for (int auctionIndex = 0; auctionIndex < pass.Auctions.Length; auctionIndex += 1)
            {
                var auction = pass.Auctions[auctionIndex];
                if (auction.HasItemsToSell(empire))
                {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();
        if (this.Passes == null)
            Data.LogError("{0} '{1}' has no passes.", this.GetType(), Name);
        else
        {
            for (int i = 0; i < this.Passes.Length; i++)
                this.Passes[i].PostDeserialization(this);
        }

        if (StaticString.IsNullOrEmpty(this.PropertyName))
            Data.LogError("{0} '{1}' has no Property.", this.GetType(), this.Name);
        if (StaticString.IsNullOrEmpty(this.ResourceName))
            Data.LogError("{0} '{1}' has no Resource.", this.GetType(), this.Name);
    }
}
