/*
 * Sets the per-phase durations of an encounter, plus the start time and total duration of its
 * battle phases. The constructor rejects a null array and keeps the given array by reference. Pack
 * writes the GUID, the phase count, each duration and then the two times, and Unpack reads them in
 * that order.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetEncounterPhasesDuration : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderSetEncounterPhasesDuration";

	public override StaticString Path
	{
		get
		{
			return OrderSetEncounterPhasesDuration.AuthenticationPath;
		}
	}

	[Flow(Control.Replicable)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Flow(Control.Replicable)]
	public double[] PhasesDuration { get; private set; }

	[Flow(Control.Replicable)]
	public double BattlePhasesStartTime { get; private set; }

	[Flow(Control.Replicable)]
	public double BattlePhasesTotalDuration { get; private set; }

	public OrderSetEncounterPhasesDuration(GameEntityGUID encounterGUID, double[] phasesDuration, double battlePhasesStartTime, double battlePhasesTotalDuration)
	{
		if (phasesDuration == null)
		{
			throw new ArgumentNullException("phasesDuration");
		}
		this.EncounterGUID = encounterGUID;
		this.PhasesDuration = phasesDuration;
		this.BattlePhasesStartTime = battlePhasesStartTime;
		this.BattlePhasesTotalDuration = battlePhasesTotalDuration;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EncounterGUID);
		// The length goes first so Unpack knows how many doubles to read before the two trailing
		// times.
		writer.Write(this.PhasesDuration.Length);
		for (int i = 0; i < this.PhasesDuration.Length; i++)
		{
			writer.Write(this.PhasesDuration[i]);
		}
		writer.Write(this.BattlePhasesStartTime);
		writer.Write(this.BattlePhasesTotalDuration);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		int phaseCount = reader.ReadInt32();
		// Each duration is an 8-byte double, so on a seekable stream 4 phases need at least 32
		// bytes left. A negative count always fails, and the long cast keeps the product from
		// overflowing.
		if (phaseCount < 0 || (reader.BaseStream.CanSeek && (long)phaseCount * 8L > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new InvalidDataException("Invalid phases duration count.");
		}
		this.PhasesDuration = new double[phaseCount];
		for (int i = 0; i < phaseCount; i++)
		{
			this.PhasesDuration[i] = reader.ReadDouble();
		}
		this.BattlePhasesStartTime = reader.ReadDouble();
		this.BattlePhasesTotalDuration = reader.ReadDouble();
	}
}
