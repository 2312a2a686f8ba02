/*
 * Reports an encounter GUID together with fleet GUIDs grouped by group index, built up through
 * RegisterFleetToCreateForGroup. Registration keeps one entry per group index and each fleet GUID
 * once within an entry, because it looks up the group first and the nested class skips duplicates.
 * Packing writes the GUID and a group count, then for each group its index, a fleet count and the
 * fleet GUIDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderReportValidatedEncounter : Cyrotor.Unity.Game.Orders.Order
{
	public class GroupFleetsGUID
	{
		private int groupIndex;

		private List<GameEntityGUID> fleetGUIDs;

		public int GroupIndex
		{
			get
			{
				return this.groupIndex;
			}
		}

		public List<GameEntityGUID> FleetGUIDs
		{
			get
			{
				return this.fleetGUIDs;
			}
		}

		/// <summary>
		/// Starts with an empty list so RegisterFleetGUID and Pack can use it directly; the group
		/// index stays 0 until the other constructor or Unpack sets it.
		/// </summary>
		public GroupFleetsGUID()
		{
			this.fleetGUIDs = new List<GameEntityGUID>();
		}

		public GroupFleetsGUID(int groupIndex, GameEntityGUID fleetGUID) : this()
		{
			this.groupIndex = groupIndex;
			this.fleetGUIDs.Add(fleetGUID);
		}

		/// <summary>
		/// Contains performs a linear scan, so a repeated fleet is added only once: registering A,
		/// B, A gives [A, B].
		/// </summary>
		public void RegisterFleetGUID(GameEntityGUID fleetGUID)
		{
			if (!this.fleetGUIDs.Contains(fleetGUID))
			{
				this.fleetGUIDs.Add(fleetGUID);
			}
		}

		public void Pack(BinaryWriter writer)
		{
			writer.Write(this.groupIndex);
			if (this.fleetGUIDs != null)
			{
				writer.Write(this.fleetGUIDs.Count);
				for (int i = 0; i < this.fleetGUIDs.Count; i++)
				{
					writer.Write((ulong)this.fleetGUIDs[i]);
				}
			}
			else
			{
				writer.Write(0);
			}
		}

		public void Unpack(BinaryReader reader)
		{
			this.groupIndex = reader.ReadInt32();
			int fleetGuidCount = reader.ReadInt32();
			// The fleet GUIDs are replaced only when the count is positive; the list is created if
			// it is missing, otherwise it is cleared before being refilled.
			if (fleetGuidCount > 0)
			{
				if (this.fleetGUIDs != null)
				{
					this.fleetGUIDs.Clear();
				}
				else
				{
					this.fleetGUIDs = new List<GameEntityGUID>();
				}
				for (int i = 0; i < fleetGuidCount; i++)
				{
					this.fleetGUIDs.Add((GameEntityGUID)reader.ReadUInt64());
				}
			}
		}
	}

	public static StaticString AuthenticationPath = "GameServer/OrderReportValidatedEncounter";

	public OrderReportValidatedEncounter(GameEntityGUID encounterGUID)
	{
		this.EncounterGUID = encounterGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderReportValidatedEncounter.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.NoLog | Order.Control.Game)]
	public GameEntityGUID EncounterGUID
	{
		get;
		set;
	}

	[Order.Flow(Order.Control.Context)]
	public List<OrderReportValidatedEncounter.GroupFleetsGUID> FleetsToCreate
	{
		get;
		private set;
	}

	/// <summary>
	/// Creates the outer list on first use, then either starts a new group entry holding this fleet
	/// or adds the fleet to the existing entry. Example: registering (1, A), (2, B), (1, C) yields
	/// two entries, group 1 with [A, C] and group 2 with [B].
	/// </summary>
	public void RegisterFleetToCreateForGroup(int groupIndex, GameEntityGUID fleetGUID)
	{
		if (this.FleetsToCreate == null)
		{
			this.FleetsToCreate = new List<OrderReportValidatedEncounter.GroupFleetsGUID>();
		}
		OrderReportValidatedEncounter.GroupFleetsGUID fleetsFromGroup = this.GetFleetsFromGroup(groupIndex);
		if (fleetsFromGroup == null)
		{
			fleetsFromGroup = new OrderReportValidatedEncounter.GroupFleetsGUID(groupIndex, fleetGUID);
			this.FleetsToCreate.Add(fleetsFromGroup);
		}
		else
		{
			fleetsFromGroup.RegisterFleetGUID(fleetGUID);
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.EncounterGUID);
		// A null FleetsToCreate is written as a count of 0.
		if (this.FleetsToCreate != null)
		{
			writer.Write(this.FleetsToCreate.Count);
			for (int i = 0; i < this.FleetsToCreate.Count; i++)
			{
				this.FleetsToCreate[i].Pack(writer);
			}
		}
		else
		{
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EncounterGUID = (GameEntityGUID)reader.ReadUInt64();
		int fleetsToCreateCount = reader.ReadInt32();
		if (fleetsToCreateCount > 0)
		{
			if (this.FleetsToCreate != null)
			{
				this.FleetsToCreate.Clear();
			}
			else
			{
				this.FleetsToCreate = new List<OrderReportValidatedEncounter.GroupFleetsGUID>();
			}
			for (int i = 0; i < fleetsToCreateCount; i++)
			{
				OrderReportValidatedEncounter.GroupFleetsGUID groupFleetsGUID = new OrderReportValidatedEncounter.GroupFleetsGUID();
				groupFleetsGUID.Unpack(reader);
				this.FleetsToCreate.Add(groupFleetsGUID);
			}
		}
	}

	/// <summary>
	/// Linear search that returns the first entry with a matching group index, or null;
	/// FleetsToCreate must be non-null, which RegisterFleetToCreateForGroup ensures before calling.
	/// </summary>
	private OrderReportValidatedEncounter.GroupFleetsGUID GetFleetsFromGroup(int groupIndex)
	{
		for (int i = 0; i < this.FleetsToCreate.Count; i++)
		{
			if (this.FleetsToCreate[i].GroupIndex == groupIndex)
			{
				return this.FleetsToCreate[i];
			}
		}
		return null;
	}
}
