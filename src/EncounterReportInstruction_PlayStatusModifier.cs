/*
 * Records a set of status tags being added to or removed from an entity's play. Pack writes the
 * tags and then the action, each as an int, and Unpack reads them in that order.
 */
using System.IO;

/// <summary>
/// A group's play gaining or losing the modifiers of a status (countered, countering...).
/// </summary>
public class EncounterReportInstruction_PlayStatusModifier : EncounterReportInstruction
{
	public EncounterReportInstruction_PlayStatusModifier()
	{
	}

	public EncounterReportInstruction_PlayStatusModifier(double startTime, IBattleSimulationEntity entity, EncounterPlayStatusTags statusTags, EncounterReportInstruction_PlayStatusModifier.ModifierAction action)
		: base(startTime, entity.EncounterEntityGUID)
	{
		this.StatusTags = statusTags;
		this.Action = action;
	}

	/// <summary>
	/// Add and Remove keep their default values 0 and 1, which are the numbers Pack writes for
	/// Action.
	/// </summary>
	public enum ModifierAction
	{
		Add,
		Remove
	}

	public EncounterReportInstruction_PlayStatusModifier.ModifierAction Action { get; private set; }

	public EncounterPlayStatusTags StatusTags { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((int)this.StatusTags);
		writer.Write((int)this.Action);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.StatusTags = (EncounterPlayStatusTags)reader.ReadInt32();
		this.Action = (EncounterReportInstruction_PlayStatusModifier.ModifierAction)reader.ReadInt32();
	}
}
