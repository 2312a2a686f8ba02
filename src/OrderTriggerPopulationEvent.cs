/*
 * Holds an empire index, a context entity GUID and an array of population event definition names,
 * all taken from live objects at construction. Pack writes the names as a count followed by each
 * string. Unpack rebuilds them into a new array, so an empty array round-trips as an empty array.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.IO;

public class OrderTriggerPopulationEvent : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderTriggerPopulationEvent";

	public override StaticString Path
	{
		get
		{
			return OrderTriggerPopulationEvent.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameClient)]
	public int EmpireIndex { get; private set; }

	[Flow(Order.Control.GameClient)]
	public GameEntityGUID ContextGUID { get; private set; }

	[Flow(Order.Control.GameClient)]
	public StaticString[] PopulationEventDefinitions { get; private set; }

	/// <summary>
	/// empire, context and the array must not be null: the first two are dereferenced here, and
	/// Pack reads the array's Length.
	/// </summary>
	public OrderTriggerPopulationEvent(Empire empire, StaticString[] populationEventDefinitions, IGameEntity context)
	{
		this.EmpireIndex = empire.Index;
		this.PopulationEventDefinitions = populationEventDefinitions;
		this.ContextGUID = context.GUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.ContextGUID);
		writer.Write(this.PopulationEventDefinitions.Length);
		for (int i = 0; i < this.PopulationEventDefinitions.Length; i++)
		{
			writer.Write(this.PopulationEventDefinitions[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.ContextGUID = reader.ReadUInt64();
		// For two names the stream holds 2 followed by the two strings. Each is read back as a
		// string and converted to StaticString when it is added to the list.
		int eventCount = reader.ReadInt32();
		List<StaticString> eventDefinitionNames = new List<StaticString>();
		for (int i = 0; i < eventCount; i++)
		{
			eventDefinitionNames.Add(reader.ReadString());
		}
		this.PopulationEventDefinitions = eventDefinitionNames.ToArray();
	}
}
