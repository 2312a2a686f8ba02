/*
 * Records a descriptor name for one entity at one time, and whether it was added or removed. The
 * name is written as a string and the action as an int, both after the base fields.
 */
using System.IO;
using Cyrotor;

/// <summary>
/// A descriptor an entity gained or lost during the battle.
/// </summary>
public class EncounterReportInstruction_Descriptor : EncounterReportInstruction
{
	public EncounterReportInstruction_Descriptor()
	{
	}

	public EncounterReportInstruction_Descriptor(double startTime, GameEntityGUID entityEncounterGUID, StaticString descriptorName, EncounterReportInstruction_Descriptor.ActionType action)
		: base(startTime, entityEncounterGUID)
	{
		this.DescriptorName = descriptorName;
		this.Action = action;
	}

	public enum ActionType
	{
		Add,
		Remove
	}

	public EncounterReportInstruction_Descriptor.ActionType Action { get; private set; }

	public StaticString DescriptorName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DescriptorName.ToString());
		writer.Write((int)this.Action);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DescriptorName = new StaticString(reader.ReadString());
		// The int read back maps to the enum by value, so Add and Remove must keep the same
		// numeric values on both ends.
		this.Action = (EncounterReportInstruction_Descriptor.ActionType)reader.ReadInt32();
	}
}
