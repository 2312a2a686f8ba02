/*
 * Order adding one empire to a war instance under a given role. Pack writes the war instance GUID,
 * then the role narrowed to one byte, then delegates to the descriptor's own Pack. Unpack reads
 * them in the same sequence and rebuilds the descriptor through the static
 * WarEmpireDescriptor.Unpack.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderJoinWarInstance : Cyrotor.Unity.Game.Orders.Order
{
	public OrderJoinWarInstance(GameEntityGUID warInstanceGuid, WarEmpireDescriptor empireDescriptor, WarGroup.Role role)
	{
		this.WarInstanceGUID = warInstanceGuid;
		this.EmpireDescriptor = empireDescriptor;
		this.Role = role;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderJoinWarInstance.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Server)]
	public GameEntityGUID WarInstanceGUID { get; private set; }

	[Order.Flow(Order.Control.Server)]
	public WarEmpireDescriptor EmpireDescriptor { get; private set; }

	[Order.Flow(Order.Control.Server)]
	public WarGroup.Role Role { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.WarInstanceGUID);
		// Role is cast to byte, so only role values from 0 to 255 survive the round trip.
		writer.Write((byte)this.Role);
		this.EmpireDescriptor.Pack(writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.WarInstanceGUID = (GameEntityGUID)reader.ReadUInt64();
		this.Role = (WarGroup.Role)reader.ReadByte();
		// This must run last because the descriptor consumes however many bytes its own format
		// takes.
		this.EmpireDescriptor = WarEmpireDescriptor.Unpack(reader);
	}

	public override string ToString()
	{
		return string.Format("{0}; WarInstance:{1}, Empire:{2}, Role:{3}", new object[]
		{
			base.ToString(),
			this.WarInstanceGUID,
			this.EmpireDescriptor,
			this.Role
		});
	}

	public static Cyrotor.StaticString AuthenticationPath = "GameServer/OrderJoinWarInstance";
}
