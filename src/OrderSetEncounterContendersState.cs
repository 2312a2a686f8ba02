/*
 * Tells an encounter that a set of contenders, each an empire index and group index pair, have
 * moved to one contender state. The public constructors either build a one-entry list through the
 * private constructor or adopt a caller's list as is. Pack writes the encounter GUID, the state as
 * an int, the entry count and then each entry's two integers. Unpack reads the same sequence and
 * checks the count against the bytes left before reading any entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderSetEncounterContendersState : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderSetEncounterContenderState";

	public override StaticString Path
	{
		get
		{
			return OrderSetEncounterContendersState.AuthenticationPath;
		}
	}

	[Flow(Control.Replicable)]
	public GameEntityGUID EncounterGUID { get; private set; }

	[Flow(Control.Replicable)]
	public List<OrderSetEncounterContendersState.EncounterContenderData> ContendersData { get; private set; }

	[Flow(Control.Replicable)]
	public EncounterContenderState ContenderState { get; private set; }

	public OrderSetEncounterContendersState(GameEntityGUID encounterGUID, int groupIndex, int empireIndex, EncounterContenderState contenderState) : this(encounterGUID, contenderState)
	{
		OrderSetEncounterContendersState.EncounterContenderData item = new OrderSetEncounterContendersState.EncounterContenderData(empireIndex, groupIndex);
		this.ContendersData.Add(item);
	}

	public OrderSetEncounterContendersState(GameEntityGUID encounterGUID, OrderSetEncounterContendersState.EncounterContenderData contenderData, EncounterContenderState contenderState) : this(encounterGUID, contenderState)
	{
		this.ContendersData.Add(contenderData);
	}

	/// <summary>
	/// The caller's list is kept by reference, so later changes to it show up in this order.
	/// </summary>
	public OrderSetEncounterContendersState(GameEntityGUID encounterGUID, List<OrderSetEncounterContendersState.EncounterContenderData> contendersData, EncounterContenderState contenderState)
	{
		this.EncounterGUID = encounterGUID;
		this.ContenderState = contenderState;
		this.ContendersData = contendersData;
	}

	/// <summary>
	/// Starts with an empty list, which the single-contender constructors then fill with one entry.
	/// </summary>
	private OrderSetEncounterContendersState(GameEntityGUID encounterGUID, EncounterContenderState contenderState)
	{
		this.EncounterGUID = encounterGUID;
		this.ContenderState = contenderState;
		this.ContendersData = new List<OrderSetEncounterContendersState.EncounterContenderData>();
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EncounterGUID);
		writer.Write((int)this.ContenderState);
		writer.Write(this.ContendersData.Count);
		for (int i = 0; i < this.ContendersData.Count; i++)
		{
			this.ContendersData[i].Pack(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = reader.ReadUInt64();
		this.ContenderState = (EncounterContenderState)reader.ReadInt32();
		int capacity = reader.ReadInt32();
		// Each entry packs two 32-bit ints, 8 bytes, so a seekable stream must still hold count
		// times 8 bytes. A count of 3 needs 24 bytes and fails if only 10 remain. The long cast
		// keeps large counts from overflowing the product, and non-seekable streams get only the
		// negative check.
		if (capacity < 0 || (reader.BaseStream.CanSeek && (long)capacity * 8L > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new InvalidDataException("Invalid contenders count.");
		}
		// A list sized to the count is created only when none exists; otherwise the entries are
		// added after what the list already holds.
		if (this.ContendersData == null)
		{
			this.ContendersData = new List<OrderSetEncounterContendersState.EncounterContenderData>(capacity);
		}
		for (int i = 0; i < capacity; i++)
		{
			OrderSetEncounterContendersState.EncounterContenderData encounterContenderData = new OrderSetEncounterContendersState.EncounterContenderData();
			encounterContenderData.Unpack(reader);
			this.ContendersData.Add(encounterContenderData);
		}
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		// Empire indexes are joined with single spaces, so entries for empires 2 and 5 give "2 5".
		// A null or empty list adds nothing, and group indexes are left out.
		if (this.ContendersData != null && this.ContendersData.Count > 0)
		{
			stringBuilder.Append(this.ContendersData[0].EmpireIndex);
			for (int i = 1; i < this.ContendersData.Count; i++)
			{
				stringBuilder.AppendFormat(" {0}", this.ContendersData[i].EmpireIndex);
			}
		}
		return string.Format("{0}; EncounterGUID:{1}, EmpireIndexes:{2}, State:{3}", new object[]
		{
			base.ToString(),
			this.EncounterGUID,
			stringBuilder,
			this.ContenderState
		});
	}

	public class EncounterContenderData
	{
		public int EmpireIndex { get; private set; }

		public int GroupIndex { get; private set; }

		/// <summary>
		/// Both indexes start at -1 until Unpack fills them.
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
}
