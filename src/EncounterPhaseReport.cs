/*
 * Holds the report instructions of one battle phase in the order they were added, and turns the
 * report into bytes and back. Pack and Unpack must handle the same fields in the same order, and
 * each instruction goes through EncounterReportInstruction's type-tagged packing.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// What the server's simulation of one battle phase produced, sent to every client.
/// </summary>
public class EncounterPhaseReport : IEncounterReportInstructionsContainer, IDisposable
{
	public EncounterPhaseReport()
	{
		// -1 marks a report whose phase is not set yet; the other constructor or Unpack assigns
		// the real index.
		this.PhaseIndex = -1;
		this.Instructions = new List<EncounterReportInstruction>();
	}

	public EncounterPhaseReport(int phaseIndex, bool isLastPhase) : this()
	{
		this.PhaseIndex = phaseIndex;
		this.IsLastPhase = isLastPhase;
	}

	public List<EncounterReportInstruction> Instructions { get; private set; }

	public bool IsLastPhase { get; set; }

	public double LastInstructionStartTime
	{
		get
		{
			// Reads the last added instruction, so it gives the latest time only when instructions
			// were added in time order; 0 when the report is empty.
			return (this.Instructions.Count > 0) ? this.Instructions[this.Instructions.Count - 1].StartTime : 0.0;
		}
	}

	public int PhaseIndex { get; set; }

	public void AddInstruction(EncounterReportInstruction instruction)
	{
		if (instruction != null)
		{
			this.Instructions.Add(instruction);
		}
	}

	public void Dispose()
	{
		this.Instructions.Clear();
	}

	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.PhaseIndex);
		writer.Write(this.IsLastPhase);
		writer.Write(this.Instructions.Count);
		for (int i = 0; i < this.Instructions.Count; i++)
		{
			EncounterReportInstruction.PackInstruction(writer, this.Instructions[i]);
		}
	}

	public void Unpack(BinaryReader reader)
	{
		this.PhaseIndex = reader.ReadInt32();
		this.IsLastPhase = reader.ReadBoolean();
		int count = reader.ReadInt32();
		// Cleared first, so unpacking into a reused report replaces its instructions instead of
		// appending to them.
		this.Instructions.Clear();
		for (int i = 0; i < count; i++)
		{
			this.Instructions.Add(EncounterReportInstruction.UnpackInstruction(reader));
		}
	}
}
