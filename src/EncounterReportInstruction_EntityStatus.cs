/*
 * Records that an entity's status changed at a given time, serialized after the base instruction
 * fields.
 */
using System.IO;

/// <summary>
/// An entity whose status changed (destroyed, deactivated...).
/// </summary>
public class EncounterReportInstruction_EntityStatus : EncounterReportInstruction
{
	public EncounterReportInstruction_EntityStatus()
	{
	}

	public EncounterReportInstruction_EntityStatus(double startTime, GameEntityGUID entityEncounterGUID, EncounterEntityStatus entityStatus)
		: base(startTime, entityEncounterGUID)
	{
		this.EntityStatus = entityStatus;
	}

	public EncounterEntityStatus EntityStatus { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The status travels as its int value, which Unpack casts back, so renumbering
		// EncounterEntityStatus changes what already packed data decodes to.
		writer.Write((int)this.EntityStatus);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EntityStatus = (EncounterEntityStatus)reader.ReadInt32();
	}
}
