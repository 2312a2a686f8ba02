/*
 * Describes, from datatable XML, what an advertisement costs and which items it may cover.
 * GetTotalCost adds the base cost, the per-turn cost times the number of turns and, if asked, the
 * notification cost. Each part is priced for a given empire through
 * DepartmentOfTheTreasury.GetProductionCost. The item names arrive as strings and are turned into
 * a StaticString array once, on first read.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class MarketplaceAdvertisementDefinition : DatatableElement
{
    public MarketplaceAdvertisementDefinition()
    {
    }

    [XmlElement]
    public CustomConstructionCost BaseCost { get; private set; }

    [XmlElement]
    public CustomConstructionCost CostPerTurn { get; private set; }

    [XmlElement]
    public CustomConstructionCost NotificationCost { get; private set; }

    [XmlIgnore]
    public StaticString[] Items
    {
        get
        {
            // The array is built on first access and reused afterwards; when no Item elements were
            // read, both arrays stay null and this returns null.
            if (privateItems == null && XmlSerializableItems != null)
            {
                privateItems = new StaticString[XmlSerializableItems.Length];
                for (int i = 0; i < privateItems.Length; i++)
                {
                    privateItems[i] = (StaticString)XmlSerializableItems[i];
                }
            }
            return privateItems;
        }
    }

    [XmlElement("Item")]
    public string[] XmlSerializableItems { get; private set; }

    /// <summary>
    /// Example: if the empire's costs come out as base 10, per turn 2 and notification 3, then 5
    /// turns with a notification gives 10 + 2 * 5 + 3 = 23, and 13 without it.
    /// </summary>
    public float GetTotalCost(Empire empire, int turns, bool notification)
    {
        var totalCost = 0f;
        totalCost += GetBaseCost(empire);
        totalCost += GetCostPerTurn(empire) * turns;
        if (notification)
        {
            totalCost += GetNotificationCost(empire);
        }

        return totalCost;
    }

    public float GetBaseCost(Empire empire)
    {
        return DepartmentOfTheTreasury.GetProductionCost(empire, BaseCost);
    }

    public float GetCostPerTurn(Empire empire)
    {
        return DepartmentOfTheTreasury.GetProductionCost(empire, CostPerTurn);
    }

    public float GetNotificationCost(Empire empire)
    {
        return DepartmentOfTheTreasury.GetProductionCost(empire, NotificationCost);
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // Reading Items here also fills the cached array, and an empty item list is only logged,
        // not rejected.
        if (Items == null)
        {
            Data.LogError("{0} {1} has no items", new object[] { GetType(), Name });
        }
    }

    private StaticString[] privateItems;
}
