/*
 * Records a projectile hit, keyed by the projectile's GUID, with the launcher, the target and the
 * damage. These are packed after the base fields in a fixed order.
 */
using System.IO;

/// <summary>
/// A shot landing: what fired it, who fired it, what it hit and for how much damage.
/// </summary>
public class EncounterReportInstruction_Hit : EncounterReportInstruction
{
	public EncounterReportInstruction_Hit()
	{
	}

	public EncounterReportInstruction_Hit(double startTime, IBattleSimulationEntity projectile, IBattleSimulationEntity launcher, IBattleSimulationEntity target, float damage)
		: base(startTime, projectile.EncounterEntityGUID)
	{
		// A null launcher or target is stored as GameEntityGUID.Zero instead of failing, so a Zero
		// GUID here means no such entity was given.
		this.LauncherEncounterGUID = (launcher != null) ? launcher.EncounterEntityGUID : GameEntityGUID.Zero;
		this.TargetEncounterGUID = (target != null) ? target.EncounterEntityGUID : GameEntityGUID.Zero;
		this.Damage = damage;
	}

	public float Damage { get; private set; }

	public GameEntityGUID LauncherEncounterGUID { get; private set; }

	public GameEntityGUID TargetEncounterGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// GUIDs go out through an explicit ulong conversion, and Unpack reads two UInt64 values
		// and then a Single in this same order.
		writer.Write((ulong)this.LauncherEncounterGUID);
		writer.Write((ulong)this.TargetEncounterGUID);
		writer.Write(this.Damage);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.LauncherEncounterGUID = reader.ReadUInt64();
		this.TargetEncounterGUID = reader.ReadUInt64();
		this.Damage = reader.ReadSingle();
	}
}
