using System.IO;

/// <summary>
/// An entity being destroyed, over Duration; what its destruction causes follows as sub-instructions.
/// </summary>
public class EncounterReportInstruction_Destruction : EncounterReportInstruction
{
	public EncounterReportInstruction_Destruction()
	{
	}

	public EncounterReportInstruction_Destruction(double startTime, IBattleSimulationEntity entity, double duration)
		: base(startTime, entity.EncounterEntityGUID)
	{
		this.Duration = duration;
	}

	public double Duration { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Duration);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Duration = reader.ReadDouble();
	}
}
