/*
 * Captures a colonized star system for a new owner after a ground battle, building on the
 * owner-swap order with a separate displayed owner and fixed flags. It adds two descriptor lists,
 * one for the attacker's system and one for the defender's. Pack writes each list as a count
 * followed by strings after the base data. Unpack reads both lists back in the same sequence,
 * checking each count through ReadCount first.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

public class OrderCaptureStarSystemWithGroundBattle : OrderSwapColonizedStarSystemOwner
{
    /// <summary>
    /// Passes true followed by three false flags to the base constructor. Null descriptor arrays
    /// are replaced by empty ones so Pack can always read Length.
    /// </summary>
    public OrderCaptureStarSystemWithGroundBattle(int empireIndex, ColonizedStarSystem colonizedStarSystem, Empire newOwner, Empire displayedNewOwner, StaticString[] descriptorsToApplyOnAttackerSystem, StaticString[] descriptorsToApplyOnDefenderSystem)
        : base(empireIndex, colonizedStarSystem, newOwner, displayedNewOwner, true, false, false, false)
    {
        this.AttackerDescriptors = descriptorsToApplyOnAttackerSystem;
        this.DefenderDescriptors = descriptorsToApplyOnDefenderSystem;
        if (this.AttackerDescriptors == null)
        {
            this.AttackerDescriptors = new StaticString[0];
        }
        if (this.DefenderDescriptors == null)
        {
            this.DefenderDescriptors = new StaticString[0];
        }
    }

    public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderCaptureStarSystemWithGroundBattle";

    public override StaticString Path { get { return AuthenticationPath; } }

    public StaticString[] AttackerDescriptors { get; private set; }

    public StaticString[] DefenderDescriptors { get; private set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // The attacker list goes first, then the defender list; each is a count followed by that
        // many length-prefixed strings.
        writer.Write(this.AttackerDescriptors.Length);
        for (int i = 0; i < this.AttackerDescriptors.Length; i++)
        {
            writer.Write((string)this.AttackerDescriptors[i]);
        }

        writer.Write(this.DefenderDescriptors.Length);
        for (int i = 0; i < this.DefenderDescriptors.Length; i++)
        {
            writer.Write((string)this.DefenderDescriptors[i]);
        }
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        // The minimum size is 1 because each string has at least a one-byte length prefix. For
        // example, a count of 3 needs at least 3 unread bytes on a seekable stream.
        int count = ReadCount(reader, 1);
        this.AttackerDescriptors = new StaticString[count];
        for (int i = 0; i < this.AttackerDescriptors.Length; i++)
        {
            this.AttackerDescriptors[i] = reader.ReadString();
        }

        count = ReadCount(reader, 1);
        this.DefenderDescriptors = new StaticString[count];
        for (int i = 0; i < this.DefenderDescriptors.Length; i++)
        {
            this.DefenderDescriptors[i] = reader.ReadString();
        }
    }

    /// <summary>
    /// A negative count throws InvalidDataException. On a seekable stream, count times
    /// minimumElementSize is computed as a long and must fit in the remaining bytes, or
    /// EndOfStreamException is thrown.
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
