/*
 * Carries a list of empire indices, a minigame GUID, a team name and a GUI-notification flag as a
 * serializable order under the GameServer path. The constructor fills every property. Pack writes
 * them after the base order data, and Unpack reads them back in the same sequence, so the two
 * methods must change together. Unpack sizes the empire array through ReadCount before it
 * allocates anything.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderBuildMinigameTeam : Cyrotor.Unity.Game.Orders.Order
{
    /// <summary>
    /// Stores the given array reference as it is. Pack reads its Length, so it needs a non-null
    /// array by packing time.
    /// </summary>
    public OrderBuildMinigameTeam(int[] empires, GameEntityGUID minigameGUID, StaticString team, bool notifyGUI)
    {
        this.Empires = empires;
        this.MinigameGUID = minigameGUID;
        this.TeamName = team;
        this.NotifyGUI = notifyGUI;
    }

    public static StaticString AuthenticationPath = "GameServer/OrderBuildMinigameTeam";

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    [Order.Flow(Order.Control.Server)]
    public int[] Empires { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID MinigameGUID { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public StaticString TeamName { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public bool NotifyGUI { get; private set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);

        // empires
        writer.Write(Empires.Length);
        for (int i = 0; i < Empires.Length; i++)
        {
            writer.Write(Empires[i]);
        }

        // The GUID goes out as a raw 64-bit value and the team name as a length-prefixed string.
        // Unpack reads them back as UInt64 and then String, in this same sequence.
        writer.Write((ulong)MinigameGUID);
        writer.Write((string)TeamName);
        writer.Write(NotifyGUI);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);

        // empires
        int numberOfEmpires = ReadCount(reader, sizeof(int));
        // By this point ReadCount has rejected negative counts. On seekable streams it has also
        // rejected counts needing more than 4 bytes each beyond what remains, so the allocation is
        // bounded by the data.
        this.Empires = new int[numberOfEmpires];
        for (int i = 0; i < numberOfEmpires; i++)
        {
            this.Empires[i] = reader.ReadInt32();
        }

        this.MinigameGUID = reader.ReadUInt64();
        this.TeamName = reader.ReadString();
        this.NotifyGUI = reader.ReadBoolean();
    }

    /// <summary>
    /// Reads a 32-bit element count and checks it before a caller allocates. A negative count
    /// throws InvalidDataException. On a seekable stream, count times minimumElementSize is
    /// computed in long so it cannot overflow, and it must fit in the bytes left. For example, 10
    /// empires at 4 bytes need 40 bytes, so with 30 left it throws EndOfStreamException.
    /// Non-seekable streams get only the sign check.
    /// </summary>
    private static int ReadCount(BinaryReader reader, int minimumElementSize)
    {
        int count = reader.ReadInt32();
        if (count < 0)
        {
            throw new InvalidDataException("Negative element count: " + count);
        }
        Stream stream = reader.BaseStream;
        if (stream.CanSeek && (long)count * minimumElementSize > stream.Length - stream.Position)
        {
            throw new EndOfStreamException("Element count exceeds remaining data: " + count);
        }
        return count;
    }
}
