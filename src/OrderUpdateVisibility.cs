/*
 * Batches visibility operations into one order, each naming an entity GUID, an empire index and a
 * visibility layer. Callers append to Operations. Pack writes the count, then 13 bytes per
 * operation (ulong GUID, int empire index, one-byte layer), and Unpack reads them back in the same
 * field order.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Game.Orders;

using UnityEngine;

#endregion

public class OrderUpdateVisibility : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderUpdateVisibility";

    public OrderUpdateVisibility()
    {
        this.Operations = new List<VisibilityOperation>();
    }

    public override StaticString Path
    {
        get
        {
            return OrderUpdateVisibility.AuthenticationPath;
        }
    }

    public List<VisibilityOperation> Operations { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(this.Operations.Count);
        for (int i = 0; i < this.Operations.Count; i++)
        {
            VisibilityOperation @operation = this.Operations[i];
            writer.Write((ulong)@operation.GUID);
            writer.Write(@operation.EmpireIndex);
            // The layer is narrowed to one byte, so its values must fit in 0 to 255 to survive
            // Unpack's cast back.
            writer.Write((byte)@operation.Layer);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        int reserve = reader.ReadInt32();
        // The constructor already creates the list, so this only builds one when it is null; read
        // operations are appended after any entries already present.
        if (this.Operations == null)
        {
            this.Operations = new List<VisibilityOperation>(reserve);
        }
        for (int i = 0; i < reserve; i++)
        {
            this.Operations.Add(new VisibilityOperation((GameEntityGUID)reader.ReadUInt64(), reader.ReadInt32(), (EntityVisibility.Layer)reader.ReadByte()));
        }
    }

    [ObjectExtension.DumpableStruct]
    public struct VisibilityOperation
    {
        public GameEntityGUID GUID;
        public int EmpireIndex;
        public EntityVisibility.Layer Layer;

        public VisibilityOperation(GameEntityGUID guid, int empireIndex, EntityVisibility.Layer layer)
        {
            this.GUID = guid;
            this.EmpireIndex = empireIndex;
            this.Layer = layer;
        }
    }
}
