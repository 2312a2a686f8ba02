/*
 * Applies an encounter mode to a set of contenders within one encounter, each contender given by
 * an empire index and a group index. Three public constructors take a single contender by its
 * indices, a single prepared record or a whole list; the first two chain to a private constructor
 * that creates an empty list and then add their one record. The wire layout is the base data, the
 * encounter GUID, the mode as an int, the contender count, then two ints per contender.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSetEncounterContendersMode : Cyrotor.Unity.Game.Orders.Order
{
	public class EncounterContenderData
	{
		public int EmpireIndex { get; private set; }

		public int GroupIndex { get; private set; }

		/// <summary>
		/// Parameterless form used by Unpack; both indices start at -1 and are replaced when read.
		/// </summary>
		public EncounterContenderData()
		{
			this.EmpireIndex = -1;
			this.GroupIndex = -1;
		}

		public EncounterContenderData(int empireIndex, int groupIndex)
		{
			this.EmpireIndex = empireIndex;
			this.GroupIndex = groupIndex;
		}

		public void Pack(BinaryWriter writer)
		{
			writer.Write(this.EmpireIndex);
			writer.Write(this.GroupIndex);
		}

		public void Unpack(BinaryReader reader)
		{
			this.EmpireIndex = reader.ReadInt32();
			this.GroupIndex = reader.ReadInt32();
		}
	}

	public static StaticString AuthenticationPath = "GameClient/OrderSetEncounterContenderMode";

	public override StaticString Path { get { return OrderSetEncounterContendersState.AuthenticationPath; } }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public List<OrderSetEncounterContendersMode.EncounterContenderData> ContendersData { get; private set; }

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public EncounterMode EncounterMode { get; private set; }

	/// <summary>
	/// This constructor takes the group index before the empire index, while the record constructor
	/// takes the empire index first, so the values are passed on as (empireIndex, groupIndex).
	/// </summary>
	public OrderSetEncounterContendersMode(GameEntityGUID encounterGUID, int groupIndex, int empireIndex, EncounterMode encounterMode) : this(encounterGUID, encounterMode)
	{
		OrderSetEncounterContendersMode.EncounterContenderData newContenderData = new OrderSetEncounterContendersMode.EncounterContenderData(empireIndex, groupIndex);
		this.ContendersData.Add(newContenderData);
	}

	public OrderSetEncounterContendersMode(GameEntityGUID encounterGUID, OrderSetEncounterContendersMode.EncounterContenderData contenderData, EncounterMode encounterMode) : this(encounterGUID, encounterMode)
	{
		this.ContendersData.Add(contenderData);
	}

	/// <summary>
	/// Stores the given list by reference without copying it; Pack reads Count directly, so the
	/// list must be non-null by the time the order is packed.
	/// </summary>
	public OrderSetEncounterContendersMode(GameEntityGUID encounterGUID, List<OrderSetEncounterContendersMode.EncounterContenderData> contendersData, EncounterMode encounterMode)
	{
		this.EncounterGUID = encounterGUID;
		this.EncounterMode = encounterMode;
		this.ContendersData = contendersData;
	}

	private OrderSetEncounterContendersMode(GameEntityGUID encounterGUID, EncounterMode encounterMode)
	{
		this.EncounterGUID = encounterGUID;
		this.EncounterMode = encounterMode;
		this.ContendersData = new List<OrderSetEncounterContendersMode.EncounterContenderData>();
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		// The mode enum is written as an int and cast back on read, so its numeric values must
		// match on the writing and reading sides.
		writer.Write((int)this.EncounterMode);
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
		this.EncounterMode = (EncounterMode)reader.ReadInt32();
		int contenderCount = reader.ReadInt32();
		// An existing list is cleared first, so only the contenders just read remain in it.
		if (this.ContendersData == null)
		{
			this.ContendersData = new List<OrderSetEncounterContendersMode.EncounterContenderData>();
		}
		else
		{
			this.ContendersData.Clear();
		}
		for (int i = 0; i < contenderCount; i++)
		{
			OrderSetEncounterContendersMode.EncounterContenderData encounterContenderData = new OrderSetEncounterContendersMode.EncounterContenderData();
			encounterContenderData.Unpack(reader);
			this.ContendersData.Add(encounterContenderData);
		}
	}
}
