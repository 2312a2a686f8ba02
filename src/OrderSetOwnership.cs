/*
 * Holds one ownership value to apply to a list of colonized star systems and serializes it for
 * transport. After the base fields, the wire layout is the float value, an int count, then one
 * ulong per system GUID. Unpack checks the count with EnsureAvailable before it allocates the
 * array.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetOwnership : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameClient/OrderSetOwnership");
    [Flow(Control.ClientAuthorized)]
    public float OwnershipValue { get; private set; }
    [Flow(Control.ClientAuthorized)]
    public GameEntityGUID[] ColonizedStarSystemGUIDs { get; private set; }
    public OrderSetOwnership(GameEntityGUID[] colonizedStarSystemsGUIDs, float ownershipValue)
    {
        this.ColonizedStarSystemGUIDs = colonizedStarSystemsGUIDs;
        this.OwnershipValue = ownershipValue;
    }

    public override StaticString Path
    {
      get
      {
        return OrderSetOwnership.AuthenticationPath;
      }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write(OwnershipValue);
        // Length is read without a check, so ColonizedStarSystemGUIDs must be set before packing;
        // an empty array packs as a count of zero.
        writer.Write(ColonizedStarSystemGUIDs.Length);
        for (int i = 0; i < ColonizedStarSystemGUIDs.Length; i++)
        {
            writer.Write((ulong)ColonizedStarSystemGUIDs[i]);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.OwnershipValue = reader.ReadSingle();
        int systemCount = reader.ReadInt32();
        EnsureAvailable(reader, systemCount, sizeof(ulong));
        this.ColonizedStarSystemGUIDs = new GameEntityGUID[systemCount];
        for (int i = 0; i < ColonizedStarSystemGUIDs.Length; i++)
        {
            this.ColonizedStarSystemGUIDs[i] = reader.ReadUInt64();
        }
    }

    /// <summary>
    /// Rejects a negative count, and on a seekable stream any count above the remaining bytes
    /// divided by elementSize. For example, 20 bytes left with 8-byte GUIDs allows at most 2;
    /// non-seekable streams get only the sign check.
    /// </summary>
    private static void EnsureAvailable(BinaryReader reader, int count, int elementSize)
    {
        if (count < 0 || (reader.BaseStream.CanSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / elementSize))
        {
            throw new EndOfStreamException();
        }
    }
}
