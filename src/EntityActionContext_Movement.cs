/*
 * Context describing one move between two node positions: the cost, the progress at departure and
 * at arrival, and the estimated departure and arrival times. The binary form keeps all seven
 * values. The store keeps the positions, progress values and cost, and on load it sets both
 * estimated times to the current game time.
 */
using Cyrotor.Serialization;
using System.IO;

public class EntityActionContext_Movement : EntityActionContext
{
	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_Movement()
	{
	}


	/// <summary>
	/// Parameters come in a different order from the binary layout, and none of them is validated.
	/// </summary>
	public EntityActionContext_Movement(NodePosition startPosition, NodePosition goalPosition, float movementCost, float movementProgressAtDeparture, double estimatedTimeOfDeparture, float movementProgressAtArrival, double estimatedTimeOfArrival)
	{
		this.StartPosition = startPosition;
		this.GoalPosition = goalPosition;
		this.MovementProgressAtDeparture = movementProgressAtDeparture;
		this.MovementProgressAtArrival = movementProgressAtArrival;
		this.EstimatedTimeOfDeparture = estimatedTimeOfDeparture;
		this.EstimatedTimeOfArrival = estimatedTimeOfArrival;
		this.MovementCost = movementCost;
	}


	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		this.StartPosition = serializer.SerializeElement<NodePosition>("StartPosition", this.StartPosition);
		this.GoalPosition = serializer.SerializeElement<NodePosition>("GoalPosition", this.GoalPosition);
		this.MovementProgressAtDeparture = serializer.SerializeElement<float>("MovementProgressAtDeparture", this.MovementProgressAtDeparture);
		this.MovementProgressAtArrival = serializer.SerializeElement<float>("MovementProgressAtArrival", this.MovementProgressAtArrival);
		this.MovementCost = serializer.SerializeElement<float>("MovementCost", this.MovementCost);

		// The estimated times are not in the store. When loading from it, both are set to
		// Game.Time, so departure and arrival read as now, e.g. 120.5 and 120.5.
		if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.LoadFromStore)
		{
			this.EstimatedTimeOfDeparture = Game.Time;
			this.EstimatedTimeOfArrival = Game.Time;
		}
	}

	public double EstimatedTimeOfArrival { get; private set; }

	public double EstimatedTimeOfDeparture { get; private set; }

	public NodePosition GoalPosition { get; private set; }

	public float MovementCost { get; private set; }

	public float MovementProgressAtArrival { get; private set; }

	public float MovementProgressAtDeparture { get; private set; }

	public NodePosition StartPosition { get; private set; }


	public override void Serialize(BinaryWriter writer)
	{
		// Binary order is start, goal, cost, progress at departure, progress at arrival, departure
		// time, arrival time. Deserialize must read them in exactly this sequence.
		NodePosition.Serialize(writer, this.StartPosition);
		NodePosition.Serialize(writer, this.GoalPosition);
		writer.Write(this.MovementCost);
		writer.Write(this.MovementProgressAtDeparture);
		writer.Write(this.MovementProgressAtArrival);
		writer.Write(this.EstimatedTimeOfDeparture);
		writer.Write(this.EstimatedTimeOfArrival);
	}


	public override void Deserialize(BinaryReader reader)
	{
		// NodePosition reads its own fields, mirroring NodePosition.Serialize.
		this.StartPosition = NodePosition.Deserialize(reader);
		this.GoalPosition = NodePosition.Deserialize(reader);
		this.MovementCost = reader.ReadSingle();
		this.MovementProgressAtDeparture = reader.ReadSingle();
		this.MovementProgressAtArrival = reader.ReadSingle();
		// The times are read as doubles, while cost and progress are read as singles, matching the
		// Write overloads chosen in Serialize.
		this.EstimatedTimeOfDeparture = reader.ReadDouble();
		this.EstimatedTimeOfArrival = reader.ReadDouble();
	}


	public override string ToString()
	{
		// Output shows the base text, node indices, cost and the two progress values, e.g. "...,
		// 3->7 (Cost: 2) from 0 to 1.".
		return string.Format("{0}, {1}->{2} (Cost: {3}) from {4} to {5}.", base.ToString(), this.StartPosition.NodeIndex, this.GoalPosition.NodeIndex, this.MovementCost, this.MovementProgressAtDeparture, this.MovementProgressAtArrival, this.EstimatedTimeOfDeparture, this.EstimatedTimeOfArrival);
	}
}
