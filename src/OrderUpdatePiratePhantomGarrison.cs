/*
 * Order carrying a pirate phantom garrison: ship counts keyed by name, a fleet GUID, ship GUIDs
 * and descriptor names, all set through public setters. Pack writes a presence flag first. When
 * the dictionary is null only false is written and nothing follows, and Unpack mirrors this by
 * returning right after reading false. Otherwise the dictionary, fleet GUID, ship GUIDs and
 * descriptor names follow in that order, each collection preceded by its int count.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Cyrotor;
using Cyrotor.Unity.Game.Orders;

using UnityEngine;

#endregion

public class OrderUpdatePiratePhantomGarrison : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderUpdatePiratePhantomGarrison";

    public OrderUpdatePiratePhantomGarrison()
    {}

    public override StaticString Path
    {
        get
        {
            return OrderUpdatePiratePhantomGarrison.AuthenticationPath;
        }
    }

    [Flow(Order.Control.Server)]
    public Dictionary<StaticString, int> ShipAmountsByName { get; set; }

    [Flow(Order.Control.Server)]
    public GameEntityGUID FleetGUID { get; set; }

    [Flow(Order.Control.Server)]
    public GameEntityGUID[] ShipGUIDs { get; set; }

    [Flow(Order.Control.Server)]
    public StaticString[] DescriptorNames { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // ShipAmountsByName
        if (this.ShipAmountsByName == null)
        {
            // Returning here also skips the fleet GUID, ship GUIDs and descriptor names, so a
            // missing dictionary means the whole payload after the flag is absent.
            writer.Write(false);
            return;
        }
        else
        {
            writer.Write(true);
            // Entries go out in dictionary enumeration order; Unpack rebuilds by key, so that
            // order has no effect on the result.
            writer.Write(this.ShipAmountsByName.Count);
            foreach (KeyValuePair<StaticString, int> item in this.ShipAmountsByName)
            {
                writer.Write((string)item.Key);
                writer.Write(item.Value);
            }
        }

        // FleetGUID
        writer.Write((ulong)this.FleetGUID);

        // ShipGUIDs
        writer.Write(this.ShipGUIDs.Length);
        for (int i = 0; i < ShipGUIDs.Length; i++)
        {
            writer.Write((ulong)this.ShipGUIDs[i]);
        }

        // DescriptorNames
        writer.Write(this.DescriptorNames.Length);
        for (int i = 0; i < this.DescriptorNames.Length; i++)
        {
            writer.Write((string)DescriptorNames[i]);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        // ShipAmountsByName
        bool shipAmountsByNameWritten = reader.ReadBoolean();
        // When the flag is false, every property keeps whatever value it had before Unpack.
        if (!shipAmountsByNameWritten)
        {
            return;
        }
        // The count also presizes the dictionary's capacity.
        int count = reader.ReadInt32();
        this.ShipAmountsByName = new Dictionary<StaticString, int>(count);
        for (int i = 0; i < count; i++)
        {
            StaticString name = reader.ReadString();
            int number = reader.ReadInt32();
            // Assigning through the indexer means a repeated name in the stream keeps its last
            // value instead of throwing.
            this.ShipAmountsByName[name] = number;
        }

        // FleetGUID
        this.FleetGUID = (GameEntityGUID)reader.ReadUInt64();

        // ShipGUIDs
        this.ShipGUIDs = new GameEntityGUID[reader.ReadInt32()];
        for (int i = 0; i < this.ShipGUIDs.Length; i++)
        {
            this.ShipGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
        }

        // DescriptorNames
        this.DescriptorNames = new StaticString[reader.ReadInt32()];
        for (int i = 0; i < this.DescriptorNames.Length; i++)
        {
            this.DescriptorNames[i] = reader.ReadString();
        }
    }
}
