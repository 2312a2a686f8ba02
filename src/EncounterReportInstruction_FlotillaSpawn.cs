using System.IO;

/// <summary>
/// A flotilla arriving on the battlefield; its ships are all there at EndTime.
/// </summary>
public class EncounterReportInstruction_FlotillaSpawn : EncounterReportInstruction
{
	public EncounterReportInstruction_FlotillaSpawn()
	{
	}

	public EncounterReportInstruction_FlotillaSpawn(double startTime, IBattleSimulationEntity flotilla, double endTime)
		: base(startTime, flotilla.EncounterEntityGUID)
	{
		this.EndTime = endTime;
	}

	public double EndTime { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EndTime);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EndTime = reader.ReadDouble();
	}
}
