/*
 * Records a medal an entity earned, with the medal's name packed as a plain string after the base
 * fields.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// A medal an entity earned in the battle.
/// </summary>
public class EncounterReportInstruction_Medal : EncounterReportInstruction
{
	public EncounterReportInstruction_Medal()
	{
	}

	public EncounterReportInstruction_Medal(double startTime, GameEntityGUID entityEncounterGUID, StaticString medalName)
		: base(startTime, entityEncounterGUID)
	{
		this.MedalName = medalName;
	}

	public StaticString MedalName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.MedalName.ToString());
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Rebuilds the name from the string that Pack produced with ToString.
		this.MedalName = new StaticString(reader.ReadString());
	}
}
