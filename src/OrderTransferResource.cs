/*
 * Requests moving an amount of a named resource for an empire, optionally tied to a context
 * entity. The first constructor takes that entity's GUID, while the second uses
 * GameEntityGUID.Zero for it. Pack writes the context GUID, the name and the amount in that order,
 * and Unpack reads them back the same way, reading the GUID as a 64-bit value.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderTransferResource : Order
{
	public OrderTransferResource(int empireIndex, GameEntityGUID contextGuid, StaticString resourceName, float amount) : base(empireIndex)
	{
		this.ContextGUID = contextGuid;
		this.ResourceName = resourceName;
		this.Amount = amount;
	}

	public OrderTransferResource(int empireIndex, StaticString resourceName, float amount) : base(empireIndex)
	{
		this.ContextGUID = GameEntityGUID.Zero;
		this.ResourceName = resourceName;
		this.Amount = amount;
	}

	public static StaticString AuthenticationPath = "DepartmentOfTheTreasury/OrderTransferResource";

	public override StaticString Path
	{
		get
		{
			return OrderTransferResource.AuthenticationPath;
		}
	}

	public GameEntityGUID ContextGUID { get; private set; }

	/// <summary>
	/// Unlike the other two properties, the name can be changed after construction.
	/// </summary>
	public StaticString ResourceName { get; set; }

	public float Amount { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ContextGUID);
		writer.Write(this.ResourceName);
		writer.Write(this.Amount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ContextGUID = (GameEntityGUID)reader.ReadUInt64();
		this.ResourceName = (StaticString)reader.ReadString();
		this.Amount = reader.ReadSingle();
	}

	public override string ToString()
	{
		return string.Format("{0}; ContextGUID:{1}, ResourceName:{2}, Amount:{3}", new object[]
		{
			base.ToString(),
			this.ContextGUID,
			this.ResourceName,
			this.Amount
		});
	}
}
