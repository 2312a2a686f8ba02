/*
 * Records a citadel weapon starting its preparation, keyed by the weapon's GUID. The constructor
 * keeps the duration, target, estimated sub-target, expected hit time and action id. Pack writes
 * them after the base fields, and Unpack must read them in exactly the same sequence.
 */
using System.IO;

/// <summary>
/// A citadel weapon starting to aim: at what, for how long, and when its shot should land.
/// </summary>
public class EncounterReportInstruction_PrepareCitadelAttack : EncounterReportInstruction
{
	public EncounterReportInstruction_PrepareCitadelAttack()
	{
	}

	public EncounterReportInstruction_PrepareCitadelAttack(double startTime, IBattleSimulationEntity weapon, double preparationDuration, IBattleSimulationEntity target, IBattleSimulationEntity estimatedSubTarget, double hitTime, uint actionId)
		: base(startTime, weapon.EncounterEntityGUID)
	{
		this.PreparationDuration = preparationDuration;
		// A missing target or estimated sub-target becomes GameEntityGUID.Zero rather than a null
		// dereference.
		this.TargetEncounterGUID = (target != null) ? target.EncounterEntityGUID : GameEntityGUID.Zero;
		this.SubTargetEncounterGUID = (estimatedSubTarget != null) ? estimatedSubTarget.EncounterEntityGUID : GameEntityGUID.Zero;
		this.HitTime = hitTime;
		this.ActionId = actionId;
	}

	public uint ActionId { get; private set; }

	public double HitTime { get; private set; }

	public double PreparationDuration { get; private set; }

	public GameEntityGUID SubTargetEncounterGUID { get; private set; }

	public GameEntityGUID TargetEncounterGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.PreparationDuration);
		writer.Write((ulong)this.TargetEncounterGUID);
		writer.Write((ulong)this.SubTargetEncounterGUID);
		writer.Write(this.HitTime);
		// ActionId is a uint and is read back with ReadUInt32, so both sides stay four bytes wide.
		writer.Write(this.ActionId);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PreparationDuration = reader.ReadDouble();
		this.TargetEncounterGUID = reader.ReadUInt64();
		this.SubTargetEncounterGUID = reader.ReadUInt64();
		this.HitTime = reader.ReadDouble();
		this.ActionId = reader.ReadUInt32();
	}
}
