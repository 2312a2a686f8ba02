/*
 * Order for an empire to spawn a traitor population in a colonized star system. The constructor
 * passes the empire index to the base Order and keeps the system GUID. The colonized planet,
 * traitor population GUID, population affinity and favored planet GUID are set afterwards. Pack
 * and Unpack carry the system, planet and population GUIDs and the affinity name, in that order.
 */
using System;
using System.Linq;
using System.IO;
using Cyrotor.Unity.Game.Orders;
using Cyrotor;

public class OrderSpawnTraitorPopulation : Order
{
    public OrderSpawnTraitorPopulation(int empireIndex, GameEntityGUID colonizedStarSystemGUID)
        : base(empireIndex)
    {
        this.ColonizedStarSystemGUID = colonizedStarSystemGUID;
    }

    public static StaticString AuthenticationPath = new StaticString("DepartmentOfTheInterior/OrderSpawnTraitorPopulation");

    public override StaticString Path
    {
        get { return OrderSpawnTraitorPopulation.AuthenticationPath; }
    }

    /// <summary>
    /// Returns true in this class; because it is virtual, a subclass may return a different value.
    /// </summary>
    public virtual bool NotifyQuests
    {
        get { return true; }
    }

    /// <summary>
    /// Tagged Any, unlike the GameServer-tagged properties below, and the only payload property set
    /// by the constructor.
    /// </summary>
    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.Any)]
    public GameEntityGUID ColonizedStarSystemGUID { get; private set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID ColonizedPlanetGUID { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID TraitorPopulationGUID { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public StaticString PopulationAffinity { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID FavoredColonizedPlanetGUID { get; set; }

    #region Serialization
    public override void Pack(System.IO.BinaryWriter writer)
    {
        // These four values follow the base data in a fixed order, which Unpack reads back in the
        // same sequence.
        base.Pack(writer);
        writer.Write((ulong)this.ColonizedStarSystemGUID);
        writer.Write((ulong)this.ColonizedPlanetGUID);
        writer.Write((ulong)this.TraitorPopulationGUID);
        writer.Write(this.PopulationAffinity);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.ColonizedStarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
        this.ColonizedPlanetGUID = (GameEntityGUID)reader.ReadUInt64();
        this.TraitorPopulationGUID = (GameEntityGUID)reader.ReadUInt64();
        this.PopulationAffinity = (StaticString)reader.ReadString();
    }
    #endregion

    public override string ToString()
    {
        // Arguments are listed in the same order as the format labels, which differs from the
        // order in which Pack writes the fields.
        return String.Format("{0}; ColonizedStarSystemGUID:{1}, TraitorPopulationGUID:{2}, ColonizedPlanetGUID:{3}, PopulationAffinity:{4}",
            base.ToString(), this.ColonizedStarSystemGUID, this.TraitorPopulationGUID, this.ColonizedPlanetGUID, this.PopulationAffinity);
    }
}
