/*
 * Carries a reveal request from machine to machine. Pack writes the base order's data, then
 * EmpireIndex, the empire index list, the target GUIDs and the exploration state. Unpack reads
 * them back in that same order, so the two methods must change together. Each array is written as
 * its length followed by its items, and -1 stands for a null array.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Reveals entities to empires, up to an exploration state.
/// </summary>
public class OrderRevealEntities : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRevealEntities";

	public OrderRevealEntities(int empireIndex)
	{
		// The index is kept in this class's own property, and Pack writes it right after the base
		// order's data.
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRevealEntities.AuthenticationPath;
		}
	}

	public int[] EmpireIndexes { get; set; }

	public GameEntityGUID[] Targets { get; set; }

	public EntityExploration.State ExplorationState { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((this.EmpireIndexes != null) ? this.EmpireIndexes.Length : -1);
		for (int index = 0; this.EmpireIndexes != null && index < this.EmpireIndexes.Length; index++)
		{
			writer.Write(this.EmpireIndexes[index]);
		}
		writer.Write((this.Targets != null) ? this.Targets.Length : -1);
		for (int index = 0; this.Targets != null && index < this.Targets.Length; index++)
		{
			writer.Write((ulong)this.Targets[index]);
		}
		// The state is written as a single byte, so only values that fit in a byte come back
		// unchanged.
		writer.Write((byte)this.ExplorationState);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		int empireIndexesLength = reader.ReadInt32();
		// A length of -1 gives back null and a length of 0 gives an empty array; the loop then
		// reads exactly that many items.
		this.EmpireIndexes = (empireIndexesLength >= 0) ? new int[empireIndexesLength] : null;
		for (int index = 0; index < empireIndexesLength; index++)
		{
			this.EmpireIndexes[index] = reader.ReadInt32();
		}
		int targetsLength = reader.ReadInt32();
		this.Targets = (targetsLength >= 0) ? new GameEntityGUID[targetsLength] : null;
		for (int index = 0; index < targetsLength; index++)
		{
			this.Targets[index] = reader.ReadUInt64();
		}
		this.ExplorationState = (EntityExploration.State)reader.ReadByte();
	}
}
