/*
 * Order removing one or more empires from their alliance, with flags for destroying an emptied
 * alliance, applying a new relation state and leaving wars. The two shorter constructors forward
 * to the full one, filling the missing values with false and, in one case, StaticString.Empty.
 * Pack writes the destroy flag, a count-prefixed list of Int32 indices, then the relation flag,
 * the state name and the leave-wars flag. Unpack reads the same sequence, bounding the count
 * through ReadElementCount.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderLeaveAlliance : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// empireIndices is a params array, so callers may list indices directly. For example, new
	/// OrderLeaveAlliance(true, 2, 5) yields EmpireIndices {2, 5}, with the other flags false and
	/// an empty state name.
	/// </summary>
	public OrderLeaveAlliance(bool destroyAllianceIfEmpty, bool handleRelationStateChanges, Cyrotor.StaticString newRelationStateName, bool leaveWars, params int[] empireIndices)
	{
		this.EmpireIndices = empireIndices;
		this.DestroyAllianceIfEmpty = destroyAllianceIfEmpty;
		this.HandleRelationStateChanges = handleRelationStateChanges;
		this.NewRelationStateName = newRelationStateName;
		this.LeaveWars = leaveWars;
	}

	public OrderLeaveAlliance(bool destroyAllianceIfEmpty, params int[] empireIndices) : this(destroyAllianceIfEmpty, false, Cyrotor.StaticString.Empty, false, empireIndices)
	{
	}

	/// <summary>
	/// Takes the state name as a string and passes it on where the full constructor expects a
	/// StaticString; LeaveWars is always false through this overload.
	/// </summary>
	public OrderLeaveAlliance(bool destroyAllianceIfEmpty, bool handleRelationStateChanges, string newRelationStateName, params int[] empireIndices) : this(destroyAllianceIfEmpty, handleRelationStateChanges, newRelationStateName, false, empireIndices)
	{
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderLeaveAlliance.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public int[] EmpireIndices { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public bool DestroyAllianceIfEmpty { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public bool HandleRelationStateChanges { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public Cyrotor.StaticString NewRelationStateName { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public bool LeaveWars { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DestroyAllianceIfEmpty);
		// The indices sit between the two leading booleans; moving them would shift every later
		// field read by Unpack.
		writer.Write(this.EmpireIndices.Length);
		for (int i = 0; i < this.EmpireIndices.Length; i++)
		{
			writer.Write(this.EmpireIndices[i]);
		}
		writer.Write(this.HandleRelationStateChanges);
		writer.Write(this.NewRelationStateName);
		writer.Write(this.LeaveWars);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DestroyAllianceIfEmpty = reader.ReadBoolean();
		// Each index takes 4 bytes, so a count of 3 needs 12 remaining bytes in a seekable stream.
		this.EmpireIndices = new int[OrderLeaveAlliance.ReadElementCount(reader, 4)];
		for (int i = 0; i < this.EmpireIndices.Length; i++)
		{
			this.EmpireIndices[i] = reader.ReadInt32();
		}
		this.HandleRelationStateChanges = reader.ReadBoolean();
		this.NewRelationStateName = reader.ReadString();
		this.LeaveWars = reader.ReadBoolean();
	}

	private static int ReadElementCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && (long)count * elementSize > stream.Length - stream.Position))
		{
			throw new InvalidDataException("Invalid element count: " + count);
		}
		return count;
	}

	public static Cyrotor.StaticString AuthenticationPath = "GameClient/OrderLeaveAlliance";
}
