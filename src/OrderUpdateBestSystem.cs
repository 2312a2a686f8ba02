/*
 * Order, built with just an empire index, that names one colonized star system; the GUID is set
 * afterwards through the public setter and travels as a single ulong after the base fields.
 */
#region Using Directives

using System.IO;

using Cyrotor;

#endregion

public class OrderUpdateBestSystem : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderUpdateBestSystem";

    public OrderUpdateBestSystem(int empireIndex) : base(empireIndex)
    {
    }

    public override StaticString Path
    {
        get
        {
            return OrderUpdateBestSystem.AuthenticationPath;
        }
    }

    [Flow(Order.Control.Server)]
    public GameEntityGUID ColonizedStarSystemGUID { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        // The GUID goes over the wire as its ulong value, and Unpack casts the same 8 bytes back.
        writer.Write((ulong)this.ColonizedStarSystemGUID);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.ColonizedStarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
    }

    public override string ToString()
    {
        return string.Format("{0}; SystemGUID:{1}", base.ToString(), this.ColonizedStarSystemGUID);
    }
}
