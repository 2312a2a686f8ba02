/*
 * Requests cancellation of a hacking program by GUID, with an optional force flag. Both
 * constructors set the same two properties, one from a GameEntityGUID and one from a float id.
 * Pack and Unpack move the GUID and then the flag.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCancelHackingProgram : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameClient/OrderCancelHackingProgram";

    public OrderCancelHackingProgram(GameEntityGUID programGUID, bool force = false)
    {
        this.ProgramGUID = programGUID;
        this.Force = force;
    }

    /// <summary>
    /// The float id is truncated toward zero on the cast to ulong, so 15.7f yields 15.
    /// </summary>
    public OrderCancelHackingProgram(float programGUID, bool force = false)
    {
        this.ProgramGUID = new GameEntityGUID((ulong)programGUID);
        this.Force = force;
    }

    public override StaticString Path { get { return AuthenticationPath; } }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID ProgramGUID { get; private set; }

    /// <summary>
    /// Marked with the Option flow control, unlike ProgramGUID, which is marked Server.
    /// </summary>
    [Order.Flow(Order.Control.Option)]
    public bool Force { get; private set; }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // Unpack mirrors this as ReadUInt64 followed by ReadBoolean.
        writer.Write((UInt64)this.ProgramGUID);
        writer.Write(this.Force);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.ProgramGUID = reader.ReadUInt64();
        this.Force = reader.ReadBoolean();
    }

    public override string ToString()
    {
        return string.Format("{0}; ProgramGUID:{1}, Force:{2}", base.ToString(), this.ProgramGUID, this.Force);
    }
}
