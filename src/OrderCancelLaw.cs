/*
 * Requests that an empire cancel a law by GUID, carrying four flags: user interaction, whether
 * forced laws may be stopped, and whether GUI and quest events are raised. Pack and Unpack move
 * the GUID and the four booleans in one fixed sequence.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;

public class OrderCancelLaw : Order
{
    /// <summary>
    /// The two event flags default to false when omitted.
    /// </summary>
    public OrderCancelLaw(int empireIndex, GameEntityGUID lawGUID, bool fromUserInteraction, bool canStopForced, bool raiseGuiEvent = false, bool raiseQuestEvent = false)
        : base(empireIndex)
    {
        this.LawGUID = lawGUID;
        this.FromUserInteraction = fromUserInteraction;
        this.CanStopForced = canStopForced;
        this.RaiseGuiEvent = raiseGuiEvent;
        this.RaiseQuestEvent = raiseQuestEvent;
    }

    public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderCancelLaw";

    public override StaticString Path { get { return AuthenticationPath; } }

    [Order.Flow(Order.Control.Server)]
    public GameEntityGUID LawGUID { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public bool FromUserInteraction { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public bool CanStopForced { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public bool RaiseGuiEvent { get; private set; }

    [Order.Flow(Order.Control.Server)]
    public bool RaiseQuestEvent { get; private set; }

    /// <summary>
    /// Builds the order from a raw GUID with fixed flags: from user interaction true, can stop
    /// forced false, raise GUI event false, raise quest event true.
    /// </summary>
    private OrderCancelLaw(int empireIndex, ulong lawGuid) : this(empireIndex, lawGuid, true, false, false, true)
    {
    }

    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        // The four booleans take one byte each, in the sequence FromUserInteraction,
        // CanStopForced, RaiseGuiEvent, RaiseQuestEvent. Unpack reads them by position, so
        // reordering either side swaps their meanings.
        writer.Write((UInt64)this.LawGUID);
        writer.Write(this.FromUserInteraction);
        writer.Write(this.CanStopForced);
        writer.Write(this.RaiseGuiEvent);
        writer.Write(this.RaiseQuestEvent);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.LawGUID = reader.ReadUInt64();
        this.FromUserInteraction = reader.ReadBoolean();
        this.CanStopForced = reader.ReadBoolean();
        this.RaiseGuiEvent = reader.ReadBoolean();
        this.RaiseQuestEvent = reader.ReadBoolean();
    }
}
