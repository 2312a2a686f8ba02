/*
 * Carries a request, for one empire, to set its ownership type and relation state toward a minor
 * empire identified by index, and turns it into bytes and back. Pack writes the base order fields,
 * then the minor index, the ownership type as an int and the relation state as a length-prefixed
 * string. Unpack must read them back in that same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetMinorOwnership : Order
{
	public static StaticString AuthenticationPath = new StaticString("DepartmentOfForeignAffairs/OrderSetMinorOwnership");

	[Flow(Control.ClientAuthorized)]
	public int MinorEmpireIndex { get; private set; }
	[Flow(Control.ClientAuthorized)]
	public MinorEmpireOwnershipType OwnershipType { get; private set; }
	[Flow(Control.ClientAuthorized)]
	public StaticString RelationState { get; private set; }

	public OrderSetMinorOwnership(int empireIndex, int minorEmpireIndex, MinorEmpireOwnershipType ownershipType, StaticString relationState)
        : base(empireIndex)
	{
		this.MinorEmpireIndex = minorEmpireIndex;
		this.OwnershipType = ownershipType;
		this.RelationState = relationState;
	}

	public override StaticString Path => OrderSetMinorOwnership.AuthenticationPath;

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.MinorEmpireIndex);
		// The enum travels as its underlying int and Unpack casts it straight back, so renumbering
		// the enum's members changes what already packed bytes mean.
		writer.Write((int)this.OwnershipType);
		writer.Write((string)this.RelationState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.MinorEmpireIndex = reader.ReadInt32();
		this.OwnershipType = (MinorEmpireOwnershipType)reader.ReadInt32();
		this.RelationState = (StaticString)reader.ReadString();
	}

	public override string ToString()
	{
		return string.Format("{0}; MinorEmpireIndex:{1}, OwnershipType:{2}, RelationState:{3}", new object[]
		{
			base.ToString(),
			this.MinorEmpireIndex,
			this.OwnershipType,
			this.RelationState
		});
	}
}
