/*
 * Order for one colonized star system that carries three lists: improvement GUIDs to remove,
 * improvement GUIDs to add and improvement names to add. The constructor sets only the system
 * GUID; the three lists are filled later through public setters. Pack writes the system GUID as a
 * ulong, then each list as an int count followed by its items, in the order remove GUIDs, add
 * GUIDs, add names. Unpack reads them back in that same order, so the two methods must change
 * together.
 */
#region Using Directives

using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game.Orders;

using UnityEngine;

#endregion

public class OrderUpdateAutoImprovements : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderUpdateAutoImprovements";

    /// <summary>
    /// No empire index is passed here; the base's parameterless constructor runs.
    /// </summary>
    public OrderUpdateAutoImprovements(GameEntityGUID colonizedStarSystemGuid)
    {
        this.ColonizedStarSystemGUID = colonizedStarSystemGuid;
    }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Flow(Order.Control.All)]
    public GameEntityGUID ColonizedStarSystemGUID { get; private set; }

    [Flow(Order.Control.Server)]
    public GameEntityGUID[] StarSystemImprovementsGuidToRemove { get; set; }

    [Flow(Order.Control.Server)]
    public GameEntityGUID[] StarSystemImprovementsGuidToAdd { get; set; }

    [Flow(Order.Control.Server)]
    public StaticString[] StarSystemImprovementsToAdd { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((ulong)this.ColonizedStarSystemGUID);

        // Each list treats null like empty: a count of 0 is written, and Unpack then builds a
        // zero-length array, so null never survives a round trip.
        if (this.StarSystemImprovementsGuidToRemove == null)
        {
            writer.Write(0);
        }
        else
        {
            writer.Write(this.StarSystemImprovementsGuidToRemove.Length);
            for (int i = 0; i < this.StarSystemImprovementsGuidToRemove.Length; i++)
            {
                writer.Write((ulong)this.StarSystemImprovementsGuidToRemove[i]);
            }
        }

        if (this.StarSystemImprovementsGuidToAdd == null)
        {
            writer.Write(0);
        }
        else
        {
            writer.Write(this.StarSystemImprovementsGuidToAdd.Length);
            for (int i = 0; i < this.StarSystemImprovementsGuidToAdd.Length; i++)
            {
                writer.Write((ulong)this.StarSystemImprovementsGuidToAdd[i]);
            }
        }

        if (this.StarSystemImprovementsToAdd == null)
        {
            writer.Write(0);
        }
        else
        {
            writer.Write(this.StarSystemImprovementsToAdd.Length);
            for (int i = 0; i < this.StarSystemImprovementsToAdd.Length; i++)
            {
                // Names are written as plain strings through an explicit conversion from
                // StaticString; Unpack turns each string back into a StaticString by assignment.
                writer.Write((string)this.StarSystemImprovementsToAdd[i]);
            }
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.ColonizedStarSystemGUID = (GameEntityGUID)reader.ReadUInt64();

        // The array is sized by the count read just before it; a count of 0 gives an empty array
        // and the loop does not run.
        this.StarSystemImprovementsGuidToRemove = new GameEntityGUID[reader.ReadInt32()];
        for (int i = 0; i < this.StarSystemImprovementsGuidToRemove.Length; i++)
        {
            this.StarSystemImprovementsGuidToRemove[i] = (GameEntityGUID)reader.ReadUInt64();
        }

        this.StarSystemImprovementsGuidToAdd = new GameEntityGUID[reader.ReadInt32()];
        for (int i = 0; i < this.StarSystemImprovementsGuidToAdd.Length; i++)
        {
            this.StarSystemImprovementsGuidToAdd[i] = (GameEntityGUID)reader.ReadUInt64();
        }

        this.StarSystemImprovementsToAdd = new StaticString[reader.ReadInt32()];
        for (int i = 0; i < this.StarSystemImprovementsToAdd.Length; i++)
        {
            this.StarSystemImprovementsToAdd[i] = reader.ReadString();
        }
    }

    public override string ToString()
    {
        return string.Format("{0}, ColonizedStarSystemGUID:{1}, StarSystemImprovementsGuidToRemove:{2}, StarSystemImprovementsGuidToAdd:{3}, StarSystemImprovementsToAdd:{4}", base.ToString(), ColonizedStarSystemGUID, StarSystemImprovementsGuidToRemove, StarSystemImprovementsGuidToAdd, StarSystemImprovementsToAdd);
    }
}
