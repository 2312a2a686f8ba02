/*
 * Order on the game client path carrying the outcome of an encounter: damage and manpower damage
 * per ship for each side, keyed by ship GUID, and the fleet on each side that receives captured
 * ships. Each of the four damage maps is packed as a count followed by GUID/value pairs, with -1
 * standing for a null map so that Unpack can give back null rather than an empty map. The
 * end-of-battle status names are static values for other code and are not packed.
 */
using System.IO;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The outcome of a battle resolved without being played: damage and captures per ship, and the fleets that welcome captured ships.
/// </summary>
public class OrderApplySimplifiedEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderApplySimplifiedEncounter";

	/// <summary>
	/// Descriptor names for the end-of-battle statuses. They are read-only, unlike
	/// AuthenticationPath.
	/// </summary>
	public static readonly StaticString EndBattleStatusRetreatDescriptorName = "EndBattleStatusRetreat";

	public static readonly StaticString EndBattleStatusCarnageDescriptorName = "EndBattleStatusCarnage";

	public static readonly StaticString EndBattleStatusDecisiveDefeatDescriptorName = "EndBattleStatusDecisiveDefeat";

	public static readonly StaticString EndBattleStatusDrawDescriptorName = "EndBattleStatusDraw";

	public static readonly StaticString EndBattleStatusMinorVictoryDescriptorName = "EndBattleStatusMinorVictory";

	public static readonly StaticString EndBattleStatusMajorVictoryDescriptorName = "EndBattleStatusMajorVictory";

	public static readonly StaticString EndBattleStatusMinorDefeatDescriptorName = "EndBattleStatusMinorDefeat";

	public static readonly StaticString EndBattleStatusMajorDefeatDescriptorName = "EndBattleStatusMajorDefeat";

	/// <summary>
	/// Sets only EmpireIndex; the damage maps stay null until they are set or unpacked.
	/// </summary>
	public OrderApplySimplifiedEncounter(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public OrderApplySimplifiedEncounter(GameEntityGUID encounterGUID, Dictionary<GameEntityGUID, float> attackerDamagePerShip, Dictionary<GameEntityGUID, float> defenderDamagePerShip, Dictionary<GameEntityGUID, float> attackerManpowerDamagePerShip, Dictionary<GameEntityGUID, float> defenderManpowerDamagePerShip, GameEntityGUID defenderFleetGUIDToWelcomeCapturedShips, GameEntityGUID attackerFleetGUIDToWelcomeCapturedShips)
	{
		// This constructor always uses -1 as EmpireIndex, and it keeps the given dictionaries by
		// reference rather than copying them.
		this.EmpireIndex = -1;
		this.EncounterGUID = encounterGUID;
		this.AttackerDamagePerShip = attackerDamagePerShip;
		this.DefenderDamagePerShip = defenderDamagePerShip;
		this.AttackerManpowerDamagePerShip = attackerManpowerDamagePerShip;
		this.DefenderManpowerDamagePerShip = defenderManpowerDamagePerShip;
		this.DefenderFleetGUIDToWelcomeCapturedShips = defenderFleetGUIDToWelcomeCapturedShips;
		this.AttackerFleetGUIDToWelcomeCapturedShips = attackerFleetGUIDToWelcomeCapturedShips;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderApplySimplifiedEncounter.AuthenticationPath;
		}
	}

	public GameEntityGUID EncounterGUID { get; set; }

	public Dictionary<GameEntityGUID, float> AttackerDamagePerShip { get; set; }

	public Dictionary<GameEntityGUID, float> DefenderDamagePerShip { get; set; }

	public Dictionary<GameEntityGUID, float> AttackerManpowerDamagePerShip { get; set; }

	public Dictionary<GameEntityGUID, float> DefenderManpowerDamagePerShip { get; set; }

	public GameEntityGUID DefenderFleetGUIDToWelcomeCapturedShips { get; set; }

	public GameEntityGUID AttackerFleetGUIDToWelcomeCapturedShips { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.EncounterGUID);
		// A count of -1 encodes a null map and 0 an empty one. For example, two attacker ships
		// give a count of 2 and then two pairs of a ulong GUID and a float, 12 bytes each: 28
		// bytes in all.
		writer.Write((this.AttackerDamagePerShip != null) ? this.AttackerDamagePerShip.Count : -1);
		if (this.AttackerDamagePerShip != null)
		{
			foreach (KeyValuePair<GameEntityGUID, float> pair in this.AttackerDamagePerShip)
			{
				writer.Write((ulong)pair.Key);
				writer.Write(pair.Value);
			}
		}
		// Same count-then-pairs layout for defender damage.
		writer.Write((this.DefenderDamagePerShip != null) ? this.DefenderDamagePerShip.Count : -1);
		if (this.DefenderDamagePerShip != null)
		{
			foreach (KeyValuePair<GameEntityGUID, float> pair in this.DefenderDamagePerShip)
			{
				writer.Write((ulong)pair.Key);
				writer.Write(pair.Value);
			}
		}
		// Same layout for attacker manpower damage.
		writer.Write((this.AttackerManpowerDamagePerShip != null) ? this.AttackerManpowerDamagePerShip.Count : -1);
		if (this.AttackerManpowerDamagePerShip != null)
		{
			foreach (KeyValuePair<GameEntityGUID, float> pair in this.AttackerManpowerDamagePerShip)
			{
				writer.Write((ulong)pair.Key);
				writer.Write(pair.Value);
			}
		}
		// Same layout for defender manpower damage.
		writer.Write((this.DefenderManpowerDamagePerShip != null) ? this.DefenderManpowerDamagePerShip.Count : -1);
		if (this.DefenderManpowerDamagePerShip != null)
		{
			foreach (KeyValuePair<GameEntityGUID, float> pair in this.DefenderManpowerDamagePerShip)
			{
				writer.Write((ulong)pair.Key);
				writer.Write(pair.Value);
			}
		}
		// The two welcome fleets go last and are always written, as plain ulongs.
		writer.Write((ulong)this.DefenderFleetGUIDToWelcomeCapturedShips);
		writer.Write((ulong)this.AttackerFleetGUIDToWelcomeCapturedShips);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Fields are read in exactly Pack's order, so a change to one method must be mirrored in
		// the other.
		this.EmpireIndex = reader.ReadInt32();
		this.EncounterGUID = reader.ReadUInt64();
		int attackerDamagePerShipCount = reader.ReadInt32();
		// A negative count gives null and skips the loop, and zero gives an empty map. The indexer
		// is used rather than Add, so a repeated GUID keeps its last value instead of throwing.
		this.AttackerDamagePerShip = (attackerDamagePerShipCount >= 0) ? new Dictionary<GameEntityGUID, float>() : null;
		for (int index = 0; index < attackerDamagePerShipCount; index++)
		{
			GameEntityGUID key = reader.ReadUInt64();
			this.AttackerDamagePerShip[key] = reader.ReadSingle();
		}
		int defenderDamagePerShipCount = reader.ReadInt32();
		// Same null-or-map rule for defender damage.
		this.DefenderDamagePerShip = (defenderDamagePerShipCount >= 0) ? new Dictionary<GameEntityGUID, float>() : null;
		for (int index = 0; index < defenderDamagePerShipCount; index++)
		{
			GameEntityGUID key = reader.ReadUInt64();
			this.DefenderDamagePerShip[key] = reader.ReadSingle();
		}
		int attackerManpowerDamagePerShipCount = reader.ReadInt32();
		// Same rule for attacker manpower damage.
		this.AttackerManpowerDamagePerShip = (attackerManpowerDamagePerShipCount >= 0) ? new Dictionary<GameEntityGUID, float>() : null;
		for (int index = 0; index < attackerManpowerDamagePerShipCount; index++)
		{
			GameEntityGUID key = reader.ReadUInt64();
			this.AttackerManpowerDamagePerShip[key] = reader.ReadSingle();
		}
		int defenderManpowerDamagePerShipCount = reader.ReadInt32();
		// Same rule for defender manpower damage.
		this.DefenderManpowerDamagePerShip = (defenderManpowerDamagePerShipCount >= 0) ? new Dictionary<GameEntityGUID, float>() : null;
		for (int index = 0; index < defenderManpowerDamagePerShipCount; index++)
		{
			GameEntityGUID key = reader.ReadUInt64();
			this.DefenderManpowerDamagePerShip[key] = reader.ReadSingle();
		}
		// The welcome fleet GUIDs are read last, defender first, matching Pack.
		this.DefenderFleetGUIDToWelcomeCapturedShips = reader.ReadUInt64();
		this.AttackerFleetGUIDToWelcomeCapturedShips = reader.ReadUInt64();
	}
}
