/*
 * Extends the create-encounter order with a parent encounter GUID, a list of contender join
 * records and optional attacking and defending group setups, and serializes them after the base
 * order's fields. Pack and Unpack must use the same sequence: base fields, the parent GUID as a
 * ulong, an int count followed by each join record, then a presence flag and body for the
 * attacking setup and then for the defending setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateAndInitEncounter : OrderCreateEncounter
{
	public static StaticString AuthenticationPath = "GameServer/OrderCreateAndInitEncounter";

	public override StaticString Path { get { return OrderCreateAndInitEncounter.AuthenticationPath; } }

	[Order.Flow(Order.Control.Context)]
	public GameEntityGUID ParentEncounterGUID { get; private set; }

	[Order.Flow(Order.Control.Context)]
	public List<OrderJoinEncounter.EncounterContenderJoinData> ContendersJoinData { get; private set; }

	[Order.Flow(Order.Control.Context)]
	public EncounterGroupSetup AttackingGroupSetup { get; private set; }

	[Order.Flow(Order.Control.Context)]
	public EncounterGroupSetup DefendingGroupSetup { get; private set; }

	/// <summary>
	/// The parent GUID arrives as a raw ulong defaulting to 0 and is cast to GameEntityGUID; the
	/// list and both setups are stored as given, and a null list or setup is handled when packing.
	/// </summary>
	public OrderCreateAndInitEncounter(Garrison attacker, Garrison defender, GameNode orbit, GameEntityGUID encounterGUID, List<OrderJoinEncounter.EncounterContenderJoinData> contendersJoinData, EncounterGroupSetup attackingGroupSetup, EncounterGroupSetup defendingGroupSetup, ulong parentEncounterGUID = 0UL) : base(attacker, defender, orbit, encounterGUID)
	{
		this.ContendersJoinData = contendersJoinData;
		this.AttackingGroupSetup = attackingGroupSetup;
		this.DefendingGroupSetup = defendingGroupSetup;
		this.ParentEncounterGUID = (GameEntityGUID)parentEncounterGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ParentEncounterGUID);
		// A null list is written as a count of 0, so after a round trip Unpack yields an empty
		// list rather than null.
		if (this.ContendersJoinData == null)
		{
			writer.Write(0);
		}
		else
		{
			writer.Write(this.ContendersJoinData.Count);
			for (int i = 0; i < this.ContendersJoinData.Count; i++)
			{
				this.ContendersJoinData[i].Pack(writer);
			}
		}
		// Each group setup is preceded by a boolean flag; false means no setup bytes follow, and
		// Unpack restores null.
		if (this.AttackingGroupSetup == null)
		{
			writer.Write(false);
		}
		else
		{
			writer.Write(true);
			this.AttackingGroupSetup.Pack(writer);
		}
		if (this.DefendingGroupSetup == null)
		{
			writer.Write(false);
		}
		else
		{
			writer.Write(true);
			this.DefendingGroupSetup.Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ParentEncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		int contenderCount = reader.ReadInt32();
		// An existing list is cleared and reused so that entries from before the unpack do not
		// remain alongside the records just read.
		if (this.ContendersJoinData != null)
		{
			this.ContendersJoinData.Clear();
		}
		else
		{
			this.ContendersJoinData = new List<OrderJoinEncounter.EncounterContenderJoinData>();
		}
		for (int i = 0; i < contenderCount; i++)
		{
			OrderJoinEncounter.EncounterContenderJoinData encounterContenderJoinData = new OrderJoinEncounter.EncounterContenderJoinData();
			encounterContenderJoinData.Unpack(reader);
			this.ContendersJoinData.Add(encounterContenderJoinData);
		}
		bool hasAttackingGroupSetup = reader.ReadBoolean();
		if (hasAttackingGroupSetup)
		{
			this.AttackingGroupSetup = new EncounterGroupSetup();
			this.AttackingGroupSetup.Unpack(reader);
		}
		else
		{
			this.AttackingGroupSetup = null;
		}
		bool hasDefendingGroupSetup = reader.ReadBoolean();
		if (hasDefendingGroupSetup)
		{
			this.DefendingGroupSetup = new EncounterGroupSetup();
			this.DefendingGroupSetup.Unpack(reader);
		}
		else
		{
			this.DefendingGroupSetup = null;
		}
	}
}
