/*
 * Order describing an edit to an existing coordination request: which request, a new galaxy
 * position and a new message, sent under an empire index. Constructors take either the request
 * object or its raw ulong GUID with separate X and Y floats. Pack writes empire index, request
 * GUID, X, Y and message after the base fields, and Unpack reads them in that order.
 */
#region Using Directives

using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

#endregion

public class OrderUpdateCoordinationRequest : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameClient/OrderUpdateCoordinationRequest";

    public OrderUpdateCoordinationRequest(int empireIndex, CoordinationRequest request, GalaxyPosition newGalaxyPosition, string newMessage)
    {
        // The empire index is a property of this class rather than a base constructor argument, so
        // Pack writes it itself.
        this.EmpireIndex = empireIndex;

        // Only the request's GUID is kept; the request object itself is not stored in the order.
        Gui.AssertNotNull(request);
        this.CoordinationRequestGUID = request.GUID;
        this.NewGalaxyPosition = newGalaxyPosition;
        this.NewMessage = newMessage;
    }

    /// <summary>
    /// Without a message this overload forwards string.Empty, so the message is an empty string
    /// rather than null.
    /// </summary>
    public OrderUpdateCoordinationRequest(int empireIndex, ulong guid, float galaxyPositionX, float galaxyPositionY) : this(empireIndex, guid, galaxyPositionX, galaxyPositionY, string.Empty)
    { }

    public OrderUpdateCoordinationRequest(int empireIndex, ulong guid, float galaxyPositionX, float galaxyPositionY, string message)
    {
        this.EmpireIndex = empireIndex;
        this.CoordinationRequestGUID = (GameEntityGUID)guid;
        this.NewGalaxyPosition = new GalaxyPosition(galaxyPositionX, galaxyPositionY);
        this.NewMessage = message;
    }

    public override StaticString Path
    {
        get
        {
            return OrderUpdateCoordinationRequest.AuthenticationPath;
        }
    }

    [Flow(Order.Control.Client)]
    public int EmpireIndex { get; private set; }

    [Flow(Order.Control.Client)]
    public string NewMessage { get; private set; }

    [Flow(Order.Control.Client)]
    public GalaxyPosition NewGalaxyPosition { get; private set; }

    [Flow(Order.Control.Client)]
    public GameEntityGUID CoordinationRequestGUID { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write((int)this.EmpireIndex);
        writer.Write((ulong)this.CoordinationRequestGUID);
        // The position is split into two floats, X then Y.
        writer.Write(this.NewGalaxyPosition.X);
        writer.Write(this.NewGalaxyPosition.Y);
        writer.Write(this.NewMessage);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.EmpireIndex = reader.ReadInt32();
        this.CoordinationRequestGUID = (GameEntityGUID)reader.ReadUInt64();
        // C# evaluates arguments left to right, so the first ReadSingle yields X and the second Y,
        // matching the write order.
        this.NewGalaxyPosition = new GalaxyPosition(reader.ReadSingle(), reader.ReadSingle());
        this.NewMessage = reader.ReadString();
    }

    public override string ToString()
    {
        return string.Format("{0}; EmpireIndex:{1}, RequestGUID:{2}, GalaxyPosition:{3}, NewMessage:{4}", base.ToString(), this.EmpireIndex, this.CoordinationRequestGUID, this.NewGalaxyPosition, this.NewMessage);
    }
}
