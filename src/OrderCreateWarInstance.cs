/*
 * Describes a war to start: its GUID, a duration override, starting war exhaustion for one group,
 * per-entity exhaustion compensation for each side, and truce-cooldown overrides. Pack and Unpack
 * carry these in one fixed order after the base data. Each dictionary is written as a count, or -1
 * for null, followed by key/value pairs.
 */
using System.IO;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Starts a war between two sides.
/// </summary>
public class OrderCreateWarInstance : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderCreateWarInstance";

	public OrderCreateWarInstance(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
		// OverrideDuration starts at -1, unlike the two truce-cooldown overrides, which start at
		// 0.
		this.OverrideDuration = -1;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateWarInstance.AuthenticationPath;
		}
	}

	public GameEntityGUID GUID { get; set; }

	public List<WarEmpireDescriptor> AttackerEmpireDescriptors { get; set; }

	public List<WarEmpireDescriptor> DefenderEmpireDescriptors { get; set; }

	public int OverrideDuration { get; set; }

	public float InitialWarExhaustValue { get; set; }

	public WarGroup.Role InitialWarExhaustGroup { get; set; }

	public Dictionary<GameEntityGUID, float> AttackerWarExhaustCompensation { get; set; }

	public Dictionary<GameEntityGUID, float> DefenderWarExhaustCompensation { get; set; }

	public int OverrideAttackerForceTruceCooldown { get; set; }

	public int OverrideDefenderForceTruceCooldown { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.GUID);
		writer.Write(this.OverrideDuration);
		writer.Write(this.InitialWarExhaustValue);
		writer.Write((int)this.InitialWarExhaustGroup);
		// A count of -1 marks a null dictionary, so Unpack can restore null rather than an empty
		// one. Each entry is the key as a 64-bit value followed by the float. For example, two
		// entries write 2 and then 2 × 12 = 24 bytes.
		writer.Write((this.AttackerWarExhaustCompensation != null) ? this.AttackerWarExhaustCompensation.Count : -1);
		if (this.AttackerWarExhaustCompensation != null)
		{
			foreach (KeyValuePair<GameEntityGUID, float> pair in this.AttackerWarExhaustCompensation)
			{
				writer.Write((ulong)pair.Key);
				writer.Write(pair.Value);
			}
		}
		writer.Write((this.DefenderWarExhaustCompensation != null) ? this.DefenderWarExhaustCompensation.Count : -1);
		if (this.DefenderWarExhaustCompensation != null)
		{
			foreach (KeyValuePair<GameEntityGUID, float> pair in this.DefenderWarExhaustCompensation)
			{
				writer.Write((ulong)pair.Key);
				writer.Write(pair.Value);
			}
		}
		// The two cooldown overrides come last, after both dictionaries, and Unpack reads them in
		// the same order.
		writer.Write(this.OverrideAttackerForceTruceCooldown);
		writer.Write(this.OverrideDefenderForceTruceCooldown);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.GUID = reader.ReadUInt64();
		this.OverrideDuration = reader.ReadInt32();
		this.InitialWarExhaustValue = reader.ReadSingle();
		this.InitialWarExhaustGroup = (WarGroup.Role)reader.ReadInt32();
		int attackerWarExhaustCompensationCount = reader.ReadInt32();
		// A negative count gives a null dictionary and skips the loop. Entries are stored through
		// the indexer, so a repeated key keeps the last value instead of throwing.
		this.AttackerWarExhaustCompensation = (attackerWarExhaustCompensationCount >= 0) ? new Dictionary<GameEntityGUID, float>() : null;
		for (int index = 0; index < attackerWarExhaustCompensationCount; index++)
		{
			GameEntityGUID key = reader.ReadUInt64();
			this.AttackerWarExhaustCompensation[key] = reader.ReadSingle();
		}
		int defenderWarExhaustCompensationCount = reader.ReadInt32();
		this.DefenderWarExhaustCompensation = (defenderWarExhaustCompensationCount >= 0) ? new Dictionary<GameEntityGUID, float>() : null;
		for (int index = 0; index < defenderWarExhaustCompensationCount; index++)
		{
			GameEntityGUID key = reader.ReadUInt64();
			this.DefenderWarExhaustCompensation[key] = reader.ReadSingle();
		}
		this.OverrideAttackerForceTruceCooldown = reader.ReadInt32();
		this.OverrideDefenderForceTruceCooldown = reader.ReadInt32();
	}
}
