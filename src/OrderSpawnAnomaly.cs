/*
 * Requests that an anomaly of a named definition be spawned on a set of target entities. Pack
 * writes the base fields, the definition name, an int target count and one ulong per target.
 * Unpack reads the same sequence and checks the count before it allocates the array.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSpawnAnomaly : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderSpawnAnomaly");

	[Flow(Control.ClientAuthorized)]
	public StaticString AnomalyDefinitionName { get; private set; }

	[Flow(Control.ClientAuthorized)]
	public GameEntityGUID[] Targets { get; private set; }

	public OrderSpawnAnomaly(StaticString anomalyDefinitionName, GameEntityGUID[] targets)
	{
		this.Targets = targets;
		this.AnomalyDefinitionName = anomalyDefinitionName;
	}

	public override StaticString Path
	{
		get
		{
			return OrderSpawnAnomaly.AuthenticationPath;
		}
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((string)this.AnomalyDefinitionName);
		// Length is read without a check, so Targets must be non-null; an empty array packs as a
		// count of zero.
		writer.Write(this.Targets.Length);
		for (int i = 0; i < this.Targets.Length; i++)
		{
			writer.Write((ulong)this.Targets[i]);
		}
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.AnomalyDefinitionName = (StaticString)reader.ReadString();
		int targetCount = reader.ReadInt32();
		EnsureAvailable(reader, targetCount, sizeof(ulong));
		this.Targets = new GameEntityGUID[targetCount];
		for (int i = 0; i < this.Targets.Length; i++)
		{
			this.Targets[i] = reader.ReadUInt64();
		}
	}

	/// <summary>
	/// For instance, with 15 bytes left and 8-byte GUIDs, a count of 2 exceeds 15/8 = 1 and throws
	/// EndOfStreamException.
	/// </summary>
	private static void EnsureAvailable(System.IO.BinaryReader reader, int count, int elementSize)
	{
		if (count < 0 || (reader.BaseStream.CanSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / elementSize))
		{
			throw new System.IO.EndOfStreamException();
		}
	}
}
