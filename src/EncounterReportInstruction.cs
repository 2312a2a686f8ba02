using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One thing that happened in a battle, at a time, to an entity; the server records them while it
/// simulates and every client replays them. Some carry the instructions that follow from them.
/// </summary>
public class EncounterReportInstruction : IEncounterReportInstructionsContainer
{
	public EncounterReportInstruction()
	{
		this.SubInstructions = new List<EncounterReportInstruction>();
	}

	public EncounterReportInstruction(double startTime, GameEntityGUID entityEncounterGUID) : this()
	{
		this.StartTime = startTime;
		this.EntityEncounterGUID = entityEncounterGUID;
	}

	public GameEntityGUID EntityEncounterGUID { get; protected set; }

	public double StartTime { get; protected set; }

	public List<EncounterReportInstruction> SubInstructions { get; private set; }

	/// <summary>
	/// Sub-instructions happen at their own times; with none, the instruction's own time is the last.
	/// </summary>
	public double LastInstructionStartTime
	{
		get
		{
			return (this.SubInstructions.Count > 0) ? this.SubInstructions[this.SubInstructions.Count - 1].StartTime : this.StartTime;
		}
	}

	/// <summary>
	/// Writes the instruction's type, then the instruction, so UnpackInstruction can build it again.
	/// </summary>
	public static void PackInstruction(BinaryWriter writer, EncounterReportInstruction instruction)
	{
		writer.Write(instruction.GetType().FullName);
		instruction.Pack(writer);
	}

	public static EncounterReportInstruction UnpackInstruction(BinaryReader reader)
	{
		string typeName = reader.ReadString();
		Type type = typeof(EncounterReportInstruction).Assembly.GetType(typeName);
		if (type == null || !typeof(EncounterReportInstruction).IsAssignableFrom(type))
		{
			throw new InvalidDataException(string.Format("Unknown encounter report instruction type '{0}'.", typeName));
		}

		EncounterReportInstruction instruction = (EncounterReportInstruction)Activator.CreateInstance(type, true);
		instruction.Unpack(reader);
		return instruction;
	}

	public void AddInstruction(EncounterReportInstruction instruction)
	{
		this.AddSubInstruction(instruction);
	}

	public void AddSubInstruction(EncounterReportInstruction instruction)
	{
		if (instruction != null)
		{
			this.SubInstructions.Add(instruction);
		}
	}

	public virtual void Pack(BinaryWriter writer)
	{
		writer.Write(this.StartTime);
		writer.Write((ulong)this.EntityEncounterGUID);
		writer.Write(this.SubInstructions.Count);
		for (int i = 0; i < this.SubInstructions.Count; i++)
		{
			EncounterReportInstruction.PackInstruction(writer, this.SubInstructions[i]);
		}
	}

	public virtual void Unpack(BinaryReader reader)
	{
		this.StartTime = reader.ReadDouble();
		this.EntityEncounterGUID = reader.ReadUInt64();
		int count = reader.ReadInt32();
		this.SubInstructions.Clear();
		for (int i = 0; i < count; i++)
		{
			this.SubInstructions.Add(EncounterReportInstruction.UnpackInstruction(reader));
		}
	}
}
