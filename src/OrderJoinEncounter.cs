/*
 * Sends an encounter GUID together with one join record per contender. Each record holds an empire
 * index, a displayed empire index, a group index, a role, a default state and an optional default
 * contender setup. The order packs the GUID, a contender count and then each record; the nested
 * record class writes its own fields, so the outer Pack and Unpack only loop over the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderJoinEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public class EncounterContenderJoinData
	{
		public int EmpireIndex { get; private set; }

		public int DisplayedEmpireIndex { get; private set; }

		public int GroupIndex { get; private set; }

		public EncounterContenderRole Role { get; private set; }

		public EncounterContenderState DefaultState { get; private set; }

		public EncounterContenderSetup DefaultSetup { get; private set; }

		/// <summary>
		/// Parameterless form used by Unpack before its fields are read from the stream; the -1
		/// indices, GroupLeader role and Setup state are replaced when read, and
		/// DisplayedEmpireIndex stays 0 until then.
		/// </summary>
		public EncounterContenderJoinData()
		{
			this.EmpireIndex = -1;
			this.GroupIndex = -1;
			this.Role = EncounterContenderRole.GroupLeader;
			this.DefaultState = EncounterContenderState.Setup;
			this.DefaultSetup = null;
		}

		public EncounterContenderJoinData(int empireIndex, int groupIndex, EncounterContenderRole role, EncounterContenderState defaultState, EncounterContenderSetup defaultSetup, int displayedEmpireIndex)
		{
			this.DisplayedEmpireIndex = displayedEmpireIndex;
			this.EmpireIndex = empireIndex;
			this.GroupIndex = groupIndex;
			this.Role = role;
			this.DefaultState = defaultState;
			this.DefaultSetup = defaultSetup;
		}

		public void SetDefaultSetup(EncounterContenderSetup defaultSetup)
		{
			this.DefaultSetup = defaultSetup;
		}

		/// <summary>
		/// DisplayedEmpireIndex is written last, after the optional setup, even though it is
		/// declared second; Unpack reads it at the same final position, so the layout follows this
		/// write order rather than the declaration order.
		/// </summary>
		public void Pack(BinaryWriter writer)
		{
			writer.Write(this.EmpireIndex);
			writer.Write(this.GroupIndex);
			writer.Write((int)this.Role);
			writer.Write((int)this.DefaultState);
			// The presence flag comes before the setup so a reader knows whether setup bytes
			// follow.
			writer.Write(this.DefaultSetup != null);
			if (this.DefaultSetup != null)
			{
				this.DefaultSetup.Pack(writer);
			}
			writer.Write(DisplayedEmpireIndex);
		}

		public void Unpack(BinaryReader reader)
		{
			this.EmpireIndex = reader.ReadInt32();
			this.GroupIndex = reader.ReadInt32();
			this.Role = (EncounterContenderRole)reader.ReadInt32();
			this.DefaultState = (EncounterContenderState)reader.ReadInt32();
			bool hasDefaultSetup = reader.ReadBoolean();
			// With hasDefaultSetup false, DefaultSetup keeps its prior value instead of being reset to
			// null.
			if (hasDefaultSetup)
			{
				this.DefaultSetup = new EncounterContenderSetup();
				this.DefaultSetup.Unpack(reader);
			}
			this.DisplayedEmpireIndex = reader.ReadInt32();
		}
	}

	public static StaticString AuthenticationPath = "GameClient/OrderJoinEncounter";

	public override StaticString Path { get { return OrderJoinEncounter.AuthenticationPath; } }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public List<OrderJoinEncounter.EncounterContenderJoinData> ContendersData { get; private set; }

	/// <summary>
	/// The list is stored by reference, so changes the caller makes to it later show up when the
	/// order is packed.
	/// </summary>
	public OrderJoinEncounter(GameEntityGUID encounterGUID, List<OrderJoinEncounter.EncounterContenderJoinData> contendersData)
	{
		this.EncounterGUID = encounterGUID;
		this.ContendersData = contendersData;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		writer.Write(this.ContendersData.Count);
		for (int i = 0; i < this.ContendersData.Count; i++)
		{
			this.ContendersData[i].Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		// Records read from the stream are appended; a new list is created only when none exists
		// yet.
		int contenderCount = reader.ReadInt32();
		if (this.ContendersData == null)
		{
			this.ContendersData = new List<OrderJoinEncounter.EncounterContenderJoinData>();
		}
		for (int i = 0; i < contenderCount; i++)
		{
			OrderJoinEncounter.EncounterContenderJoinData encounterContenderJoinData = new OrderJoinEncounter.EncounterContenderJoinData();
			encounterContenderJoinData.Unpack(reader);
			this.ContendersData.Add(encounterContenderJoinData);
		}
	}
}
