/*
 * Order listing ships to retrofit, each pairing a ship GUID with a new design GUID. The list
 * starts empty and is filled through the public setter. Each entry is packed as two ulongs after
 * an int count, and Unpack rebuilds the array in the same order.
 */
#region Using Directives

using System.IO;

using Cyrotor;

#endregion

public class OrderUpgradeStartingShips : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderUpgradeStartingShips";

    public OrderUpgradeStartingShips(int empireIndex) : base(empireIndex)
    {
        // An empty array rather than null, so Pack can read Length even when nothing was set.
        this.ShipsToRetrofit = new ShipRetrofitData[0];
    }

    public override StaticString Path
    {
        get
        {
            return OrderUpgradeStartingShips.AuthenticationPath;
        }
    }

    [Flow(Order.Control.Server)]
    public ShipRetrofitData[] ShipsToRetrofit { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(this.ShipsToRetrofit.Length);
        for (int i = 0; i < this.ShipsToRetrofit.Length; i++)
        {
            writer.Write((ulong)this.ShipsToRetrofit[i].ShipGUID);
            writer.Write((ulong)this.ShipsToRetrofit[i].NewShipDesignGUID);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        int shipCount = reader.ReadInt32();
        this.ShipsToRetrofit = new ShipRetrofitData[shipCount];
        for (int i = 0; i < shipCount; i++)
        {
            GameEntityGUID shipGUID = (GameEntityGUID)reader.ReadUInt64();
            GameEntityGUID newShipDesignGUID = (GameEntityGUID)reader.ReadUInt64();
            this.ShipsToRetrofit[i] = new ShipRetrofitData(shipGUID, newShipDesignGUID);
        }
    }

    public struct ShipRetrofitData
    {
        public GameEntityGUID ShipGUID;

        public GameEntityGUID NewShipDesignGUID;

        /// <summary>
        /// With only a ship GUID, the design GUID defaults to GameEntityGUID.Zero.
        /// </summary>
        public ShipRetrofitData(GameEntityGUID shipGUID)
            : this(shipGUID, GameEntityGUID.Zero)
        {
        }

        public ShipRetrofitData(GameEntityGUID shipGUID, GameEntityGUID newShipDesignGUID)
        {
            this.ShipGUID = shipGUID;
            this.NewShipDesignGUID = newShipDesignGUID;
        }
    }
}
