/*
 * Asks for a temporary effect, named by its definition, to be started on a target entity for the
 * given empire. Pack writes the base order, then the name, then the target GUID. Unpack reads the
 * same fields in the same order, reading the GUID as a 64-bit value.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderStartTemporaryEffect : Order
{
	public OrderStartTemporaryEffect(int empireIndex, StaticString definitionName, GameEntityGUID targetGUID) : base(empireIndex)
	{
		this.DefinitionName = definitionName;
		this.TargetGUID = targetGUID;
	}

	public static StaticString AuthenticationPath = "DepartmentOfDevelopment/OrderStartTemporaryEffect";

	public override StaticString Path
	{
		get
		{
			return OrderStartTemporaryEffect.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Deserialization)]
	public StaticString DefinitionName { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public GameEntityGUID TargetGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DefinitionName);
		writer.Write(this.TargetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DefinitionName = reader.ReadString();
		this.TargetGUID = (GameEntityGUID)reader.ReadUInt64();
	}
}
