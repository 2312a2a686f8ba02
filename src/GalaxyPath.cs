using System.IO;
using Cyrotor.Serialization;

/// <summary>
/// A path found through the galaxy: its nodes from start to destination, its cost, and what it was
/// searched with.
/// </summary>
public class GalaxyPath : ISerializable
{
	public GalaxyPath()
	{
		this.PathPositions = new NodePosition[0];
	}

	public GalaxyPath(NodePosition[] pathPositions, float pathCost, PathfindingRequestSettings settings, PathfindingData data, bool usesPortals)
	{
		this.PathPositions = pathPositions ?? new NodePosition[0];
		this.PathCost = pathCost;
		this.Settings = settings;
		this.Data = data;
		this.UsesPortals = usesPortals;
	}

	public NodePosition[] PathPositions { get; private set; }

	public float PathCost { get; private set; }

	public PathfindingRequestSettings Settings { get; private set; }

	public PathfindingData Data { get; private set; }

	// Set when a hop of the path goes through a portal.
	public bool UsesPortals { get; private set; }

	public NodePosition Start
	{
		get
		{
			return (this.PathPositions.Length > 0) ? this.PathPositions[0] : NodePosition.Invalid;
		}
	}

	public NodePosition Destination
	{
		get
		{
			return (this.PathPositions.Length > 0) ? this.PathPositions[this.PathPositions.Length - 1] : NodePosition.Invalid;
		}
	}

	// The node after the start, or Invalid when the path has no further node.
	public NodePosition Next
	{
		get
		{
			return (this.PathPositions.Length > 1) ? this.PathPositions[1] : NodePosition.Invalid;
		}
	}

	/// <summary>
	/// Extends the path by one hop from its destination to the goal; false when the hop can't be made.
	/// </summary>
	public bool AddMovement(NodePosition goal, IPathfindingService pathfindingService)
	{
		NodePosition destination = this.Destination;
		if (destination == NodePosition.Invalid || goal == NodePosition.Invalid || pathfindingService == null)
		{
			return false;
		}
		float cost = pathfindingService.GetTransitionCost(this.Data, destination, goal, this.Settings).Cost;
		if (float.IsInfinity(cost))
		{
			return false;
		}
		NodePosition[] positions = new NodePosition[this.PathPositions.Length + 1];
		this.PathPositions.CopyTo(positions, 0);
		positions[positions.Length - 1] = goal;
		this.PathPositions = positions;
		this.PathCost += cost;
		return true;
	}

	/// <summary>
	/// Writes the nodes, the cost and the portal flag; the search settings and data stay local.
	/// </summary>
	public void Serialize(BinaryWriter writer)
	{
		writer.Write(this.PathPositions.Length);
		for (int i = 0; i < this.PathPositions.Length; i++)
		{
			NodePosition.Serialize(writer, this.PathPositions[i]);
		}
		writer.Write(this.PathCost);
		writer.Write(this.UsesPortals);
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.PathCost = serializer.SerializeAttribute<float>("PathCost", this.PathCost);
		this.UsesPortals = serializer.SerializeAttribute<bool>("UsesPortals", this.UsesPortals);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.PathPositions = serializer.SerializeElement<NodePosition>("PathPositions", this.PathPositions) ?? new NodePosition[0];
		this.Settings = serializer.SerializeElement<PathfindingRequestSettings>("Settings", this.Settings);
		this.Data = serializer.SerializeElement<PathfindingData>("Data", this.Data);
	}

	public void Deserialize(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		this.PathPositions = new NodePosition[count];
		for (int i = 0; i < count; i++)
		{
			this.PathPositions[i] = NodePosition.Deserialize(reader);
		}
		this.PathCost = reader.ReadSingle();
		this.UsesPortals = reader.ReadBoolean();
	}
}
