/*
 * Order holding one float for global dust production, set through its public setter after
 * construction and serialized as four bytes after the base fields.
 */
#region Using Directives

using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game.Orders;

#endregion

public class OrderUpdateDustInflation : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = "GameServer/OrderUpdateDustInflation";

    public OrderUpdateDustInflation()
    { }

    public override StaticString Path
    {
        get
        {
            return OrderUpdateDustInflation.AuthenticationPath;
        }
    }

    [Flow(Order.Control.Server)]
    public float DustGlobalProduction { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        // Written with Write(float), so Unpack must read it back with ReadSingle.
        writer.Write(this.DustGlobalProduction);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        this.DustGlobalProduction = reader.ReadSingle();
    }

    public override string ToString()
    {
        return string.Format("{0}; DustGlobalProduction:{1}", base.ToString(), this.DustGlobalProduction);
    }
}
