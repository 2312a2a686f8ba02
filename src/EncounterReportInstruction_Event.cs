using System.IO;

/// <summary>
/// A moment of the battle others react to: a phase starting, the battle ending, an entity entering
/// an area, a citadel's attack going through its steps.
/// </summary>
public class EncounterReportInstruction_Event : EncounterReportInstruction
{
	public EncounterReportInstruction_Event()
	{
	}

	public EncounterReportInstruction_Event(double startTime, GameEntityGUID entityEncounterGUID, EncounterEventType eventType)
		: base(startTime, entityEncounterGUID)
	{
		this.EventType = eventType;
	}

	public EncounterEventType EventType { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((int)this.EventType);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EventType = (EncounterEventType)reader.ReadInt32();
	}
}
