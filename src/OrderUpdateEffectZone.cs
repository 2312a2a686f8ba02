/*
 * Batches effect-zone operations into one order, each pairing a provider GUID and a target GUID
 * with an add, remove or refresh type. Callers append to Operations. Pack writes the count and
 * then 17 bytes per operation (two ulongs and one byte), and Unpack reads them back into the list
 * in the same field order.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game.Orders;

using UnityEngine;

#endregion

public class OrderUpdateEffectZone : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderUpdateEffectZone";

    public OrderUpdateEffectZone()
    {
        this.Operations = new List<EffectZoneOperation>();
    }

    public override StaticString Path
    {
        get
        {
            return OrderUpdateEffectZone.AuthenticationPath;
        }
    }

    public List<EffectZoneOperation> Operations { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.Operations.Count);
        for (int i = 0; i < this.Operations.Count; i++)
        {
            EffectZoneOperation @operation = this.Operations[i];
            writer.Write((ulong)@operation.ProviderGUID);
            writer.Write((ulong)@operation.TargetGUID);
            // The type is stored as a single byte though the enum is int-based; its values 0 to 2
            // fit, and Unpack casts the byte back to the enum.
            writer.Write((byte)@operation.Type);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        int reserve = reader.ReadInt32();
        // The constructor already creates the list, so this only builds one when it is null;
        // operations read here are appended after any entries already present.
        if (this.Operations == null)
        {
            this.Operations = new List<EffectZoneOperation>(reserve);
        }
        for (int i = 0; i < reserve; i++)
        {
            this.Operations.Add(new EffectZoneOperation((GameEntityGUID)reader.ReadUInt64(), (GameEntityGUID)reader.ReadUInt64(), (EffectZoneOperation.OperationType)reader.ReadByte()));
        }
    }

    /// <summary>
    /// Value type, so reading an element from Operations yields a copy independent of the stored
    /// entry.
    /// </summary>
    public struct EffectZoneOperation
    {
        public GameEntityGUID ProviderGUID;
        
        public GameEntityGUID TargetGUID;

        public OperationType Type;

        public EffectZoneOperation(GameEntityGUID providerGUID, GameEntityGUID targetGUID, OperationType type)
        {
            this.ProviderGUID = providerGUID;
            this.TargetGUID = targetGUID;
            this.Type = type;
        }

        public enum OperationType : int
        {
            AddToZone = 0,
            RemoveFromZone = 1,
            Refresh = 2,
        }
    }
}
