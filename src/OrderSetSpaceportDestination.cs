/*
 * Names, for an empire, a star system holding a spaceport and a destination star system. Pack
 * serializes both GUIDs as ulongs after the base fields, spaceport first and destination second,
 * and Unpack must repeat that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSetSpaceportDestination : Order
{
    public static StaticString AuthenticationPath = new StaticString("GameClient/OrderSetSpaceportDestination");

    [Flow(Control.ClientRequested)]
    public GameEntityGUID SpaceportStarSystemGUID { get; private set; }
    [Flow(Control.ClientRequested)]
    public GameEntityGUID DestinationStarSystemGUID { get; private set; }

    public override StaticString Path
    {
        get
        {
            return OrderSetSpaceportDestination.AuthenticationPath;
        }
    }

    public OrderSetSpaceportDestination(int empireIndex, GameEntityGUID spaceportStarSystemGUID, GameEntityGUID destinationStarSystemGUID) : base(empireIndex)
    {
        this.SpaceportStarSystemGUID = spaceportStarSystemGUID;
        this.DestinationStarSystemGUID = destinationStarSystemGUID;
    }

    /// <summary>
    /// Converts raw ulong GUIDs explicitly and forwards to the public constructor, so the fields
    /// are assigned in one place only.
    /// </summary>
    private OrderSetSpaceportDestination(int empireIndex, ulong spaceportStarSystemGuid, ulong destinationStarSystemGuid) : this(empireIndex, (GameEntityGUID)spaceportStarSystemGuid, (GameEntityGUID)destinationStarSystemGuid)
    {
    }

    /// <summary>
    /// No ToString override exists here, so log output shows only what the base order prints.
    /// </summary>
    public override void Pack(System.IO.BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.SpaceportStarSystemGUID);
        writer.Write((ulong)this.DestinationStarSystemGUID);
    }

    public override void Unpack(System.IO.BinaryReader reader)
    {
        base.Unpack(reader);
        this.SpaceportStarSystemGUID = reader.ReadUInt64();
        this.DestinationStarSystemGUID = reader.ReadUInt64();
    }
}
