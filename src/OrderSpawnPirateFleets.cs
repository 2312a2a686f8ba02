/*
 * Carries the result of a pirate fleet spawn as a network order: a map of ship amounts keyed by
 * GUID, and GUID arrays for lairs, fleets, missions and ships. It also holds descriptor names, a
 * mission name, and the next spawn's power level name and index. Pack and Unpack write and read
 * these fields in one fixed order. The two private helpers give every GUID array the same
 * count-then-values layout. A null ShipAmountsByGUID acts as a presence flag for the whole
 * payload: when it is null, nothing after the base data is written, and Unpack stops at the same
 * point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;

public class OrderSpawnPirateFleets : Cyrotor.Unity.Game.Orders.Order
{
    /// <summary>
    /// Takes no arguments; every payload property is set afterwards, either through its setter or
    /// by Unpack.
    /// </summary>
    public OrderSpawnPirateFleets() { }

    public static StaticString AuthenticationPath = "GameServer/OrderSpawnPirateFleets";

    public override StaticString Path { get { return OrderSpawnPirateFleets.AuthenticationPath; } }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public Dictionary<GameEntityGUID, int> ShipAmountsByGUID { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID[] LairGUIDs { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID[] FleetGUIDs { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID[] ShipGUIDs { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public GameEntityGUID[] MissionGUIDs { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public StaticString[] DescriptorNames { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public StaticString MissionName { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public StaticString NextFleetSpawnPowerLevelName { get; set; }

    [Cyrotor.Unity.Game.Orders.Order.Flow(Cyrotor.Unity.Game.Orders.Order.Control.GameServer)]
    public int NextFleetSpawnIndex { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // The leading boolean tells Unpack whether any payload follows. Returning here also skips
        // the GUID arrays and names, so they are not written even if they are set.
        if (this.ShipAmountsByGUID == null)
        {
            writer.Write(false);
            return;
        }
        writer.Write(true);

        writer.Write(this.ShipAmountsByGUID.Count);
        // Each entry is written as the GUID's 64-bit value followed by the Int32 amount, so a map
        // with two entries takes a four-byte count plus 24 bytes.
        foreach (var kvp in this.ShipAmountsByGUID)
        {
            writer.Write((UInt64)kvp.Key);
            writer.Write(kvp.Value);
        }

        // The array order here is lairs, fleets, missions, ships, unlike the property declaration
        // order. It must match the UnpackGUIDs calls exactly, since nothing in the stream labels
        // the arrays.
        PackGUIDs(writer, this.LairGUIDs);
        PackGUIDs(writer, this.FleetGUIDs);
        PackGUIDs(writer, this.MissionGUIDs);
        PackGUIDs(writer, this.ShipGUIDs);
        writer.Write(this.DescriptorNames.Length);
        for (Int32 i = 0; i < this.DescriptorNames.Length; i++)
        {
            writer.Write(this.DescriptorNames[i]);
        }
        writer.Write(this.MissionName);
        writer.Write(this.NextFleetSpawnPowerLevelName);
        writer.Write(this.NextFleetSpawnIndex);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        // False means Pack found no ship map, so nothing beyond what the base class read is filled
        // in.
        if (!reader.ReadBoolean())
        {
            return;
        }

        int count = reader.ReadInt32();
        // Capacity comes from the stored count. Because entries are assigned through the indexer,
        // a repeated GUID in the stream keeps its last amount instead of throwing.
        this.ShipAmountsByGUID = new Dictionary<GameEntityGUID, int>(count);
        for (int i = 0; i < count; i++)
        {
            var guid = (GameEntityGUID)reader.ReadUInt64();
            int amount = reader.ReadInt32();
            this.ShipAmountsByGUID[guid] = amount;
        }

        this.LairGUIDs = UnpackGUIDs(reader);
        this.FleetGUIDs = UnpackGUIDs(reader);
        this.MissionGUIDs = UnpackGUIDs(reader);
        this.ShipGUIDs = UnpackGUIDs(reader);

        this.DescriptorNames = new StaticString[reader.ReadInt32()];
        for (int i = 0; i < this.DescriptorNames.Length; i++)
        {
            this.DescriptorNames[i] = (StaticString)reader.ReadString();
        }

        this.MissionName = (StaticString)reader.ReadString();
        this.NextFleetSpawnPowerLevelName = (StaticString)reader.ReadString();
        this.NextFleetSpawnIndex = reader.ReadInt32();
    }

    /// <summary>
    /// Writes an Int32 length and then each GUID as a 64-bit value; an empty array writes only the
    /// zero length.
    /// </summary>
    void PackGUIDs(BinaryWriter writer, GameEntityGUID[] guids)
    {
        writer.Write(guids.Length);
        for (int i = 0; i < guids.Length; i++)
        {
            writer.Write((ulong)guids[i]);
        }
    }

    /// <summary>
    /// Reads back the length-prefixed layout written by PackGUIDs; a zero length yields an empty
    /// array, not null.
    /// </summary>
    GameEntityGUID[] UnpackGUIDs(BinaryReader reader)
    {
        GameEntityGUID[] guids = new GameEntityGUID[reader.ReadInt32()];
        for (int i = 0; i < guids.Length; i++)
        {
            guids[i] = (GameEntityGUID)reader.ReadUInt64();
        }
        return guids;
    }
}
