/*
 * Records a star system GUID, the index of an empire to own it, a consumed population name and a
 * resource amount. These are packed after the base data in that order and read back in the same
 * order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Lets the empire influencing a star system consume one of its populations for lifeforce; the
/// preprocessor picks the population and the amount.
/// </summary>
public class OrderConsumeInfluencedSystemPopulation : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderConsumeInfluencedSystemPopulation";

	public OrderConsumeInfluencedSystemPopulation()
	{
	}

	public OrderConsumeInfluencedSystemPopulation(int empireIndex, ColonizedStarSystem colonizedStarSystem, Empire newOwner)
		: base(empireIndex)
	{
		// Only the system's GUID and the empire's index are stored, so both arguments must be
		// non-null; the population name and the amount stay unset until they are assigned or
		// unpacked.
		this.SystemGUID = colonizedStarSystem.GUID;
		this.NewOwnerIndex = newOwner.Index;
	}

	public override StaticString Path
	{
		get
		{
			return OrderConsumeInfluencedSystemPopulation.AuthenticationPath;
		}
	}

	public GameEntityGUID SystemGUID { get; set; }

	public int NewOwnerIndex { get; set; }

	public StaticString ConsumedPopulationName { get; set; }

	public float ResourceAmount { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.SystemGUID);
		writer.Write(this.NewOwnerIndex);
		// A null name is written as empty, since the writer rejects null.
		writer.Write((string)this.ConsumedPopulationName ?? string.Empty);
		writer.Write(this.ResourceAmount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.SystemGUID = reader.ReadUInt64();
		this.NewOwnerIndex = reader.ReadInt32();
		this.ConsumedPopulationName = reader.ReadString();
		this.ResourceAmount = reader.ReadSingle();
	}
}
