/*
 * Collects one contender's garrison setups for a group and moves them across a binary stream. Pack
 * writes the index, role, main garrison GUID and count, then each garrison setup; Unpack reads the
 * same fields in the same order, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// One empire's side of a group's setup: the fleets and garrisons it brings, the main one first.
/// </summary>
public class EncounterContenderSetup : IDisposable
{
	public EncounterContenderSetup()
	{
		// -1 stays until the other constructor or Unpack sets a real index.
		this.ContenderIndex = -1;
		this.GarrisonSetups = new List<EncounterGarrisonSetup>();
	}

	public EncounterContenderSetup(int contenderIndex, EncounterGroupRole role) : this()
	{
		this.ContenderIndex = contenderIndex;
		this.Role = role;
	}

	public int ContenderIndex { get; private set; }

	public List<EncounterGarrisonSetup> GarrisonSetups { get; private set; }

	public GameEntityGUID MainGarrisonGUID { get; set; }

	public EncounterGroupRole Role { get; private set; }

	public void AddGarrison(Garrison garrison, bool involvedInEncounter, bool mainLine, int attackSequence)
	{
		if (garrison == null)
		{
			return;
		}

		for (int i = 0; i < this.GarrisonSetups.Count; i++)
		{
			// A garrison whose GUID is already listed is skipped, so each appears once, in the
			// order it was first added.
			if (this.GarrisonSetups[i].GarrisonGUID == garrison.GUID)
			{
				return;
			}
		}

		this.GarrisonSetups.Add(new EncounterGarrisonSetup(garrison, involvedInEncounter, mainLine, attackSequence));
	}

	public void Dispose()
	{
		this.GarrisonSetups.Clear();
	}

	public void Pack(BinaryWriter writer)
	{
		writer.Write(this.ContenderIndex);
		writer.Write((int)this.Role);
		writer.Write((ulong)this.MainGarrisonGUID);
		writer.Write(this.GarrisonSetups.Count);
		for (int i = 0; i < this.GarrisonSetups.Count; i++)
		{
			this.GarrisonSetups[i].Pack(writer);
		}
	}

	public void Unpack(BinaryReader reader)
	{
		this.ContenderIndex = reader.ReadInt32();
		this.Role = (EncounterGroupRole)reader.ReadInt32();
		this.MainGarrisonGUID = reader.ReadUInt64();
		// A count of zero leaves an empty list.
		int count = reader.ReadInt32();
		// Clearing first makes Unpack on a setup already in use replace its garrisons rather than
		// append to them.
		this.GarrisonSetups.Clear();
		for (int i = 0; i < count; i++)
		{
			EncounterGarrisonSetup garrisonSetup = new EncounterGarrisonSetup();
			garrisonSetup.Unpack(reader);
			this.GarrisonSetups.Add(garrisonSetup);
		}
	}
}
