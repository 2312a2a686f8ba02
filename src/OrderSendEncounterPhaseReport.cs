/*
 * Sends one phase report for an encounter. Pack writes the encounter GUID as a ulong and then lets
 * the report serialize itself; Unpack creates a fresh EncounterPhaseReport and fills it from the
 * stream at the same position.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSendEncounterPhaseReport : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderSendEncounterPhaseReport";

	public override StaticString Path { get { return OrderSendEncounterPhaseReport.AuthenticationPath; } }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public EncounterPhaseReport PhaseReport { get; private set; }

	public OrderSendEncounterPhaseReport(GameEntityGUID encounterGUID, EncounterPhaseReport phaseReport)
	{
		// A null report is rejected up front, so Pack can call PhaseReport.Pack without checking
		// for null.
		if (phaseReport == null)
		{
			throw new ArgumentNullException("report");
		}
		this.EncounterGUID = encounterGUID;
		this.PhaseReport = phaseReport;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		this.PhaseReport.Pack(writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		this.PhaseReport = new EncounterPhaseReport();
		this.PhaseReport.Unpack(reader);
	}
}
