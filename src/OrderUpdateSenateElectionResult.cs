/*
 * Order that carries one election result for an empire; the result object packs and unpacks its
 * own fields right after the base fields.
 */
#region Using Directives

using System.IO;

using Cyrotor;

#endregion

public class OrderUpdateSenateElectionResult : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderUpdateSenateElectionResult";

    public OrderUpdateSenateElectionResult(int empireIndex, ElectionResult electionResult) : base(empireIndex)
    {
        this.ElectionResult = electionResult;
    }

    public override StaticString Path
    {
        get
        {
            return OrderUpdateSenateElectionResult.AuthenticationPath;
        }
    }

    [Flow(Order.Control.Client)]
    public ElectionResult ElectionResult { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        this.ElectionResult.Pack(writer);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        // A fresh result is created before reading, so Unpack does not depend on an existing
        // instance.
        this.ElectionResult = new ElectionResult();
        this.ElectionResult.Unpack(reader);
    }
}
