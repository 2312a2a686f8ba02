/*
 * Applies a named election action to a named politics entry for one empire. The empire index goes
 * to the base order, and Pack and Unpack handle the action name and then the politics name in that
 * order. The private constructor takes plain strings and converts them to StaticString before
 * passing them on.
 */
using System.IO;
using Cyrotor;

public class OrderApplyElectionAction : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDomesticAffairs/OrderApplyElectionAction";

	public OrderApplyElectionAction(int empireIndex, StaticString electionActionName, StaticString politicsName) : base(empireIndex)
	{
		this.ElectionActionName = electionActionName;
		this.PoliticsName = politicsName;
	}

	private OrderApplyElectionAction(int empireIndex, string electionActionName, string politicsName) : this(empireIndex, (StaticString)electionActionName, (StaticString)politicsName)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderApplyElectionAction.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public StaticString ElectionActionName { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public StaticString PoliticsName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ElectionActionName);
		writer.Write(this.PoliticsName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ElectionActionName = reader.ReadString();
		this.PoliticsName = reader.ReadString();
	}

	public override string ToString()
	{
		// This text starts with the order's runtime type name rather than the base order's own
		// text, for example "OrderApplyElectionAction ElectionActionName:A, PoliticsName:P".
		return string.Format("{0} ElectionActionName:{1}, PoliticsName:{2}", base.GetType(), this.ElectionActionName, this.PoliticsName);
	}
}
