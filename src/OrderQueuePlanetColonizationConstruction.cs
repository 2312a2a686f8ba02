using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Queues the colonization of a planet in the construction queue of a colonized star system.
/// </summary>
public class OrderQueuePlanetColonizationConstruction : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderQueuePlanetColonizationConstruction";

	public OrderQueuePlanetColonizationConstruction()
	{
	}

	public OrderQueuePlanetColonizationConstruction(int empireIndex, GameEntityGUID contextGUID, StaticString constructibleElementName, GameEntityGUID planetGUID)
		: base(empireIndex)
	{
		this.ContextGUID = contextGUID;
		this.ConstructibleElementName = constructibleElementName;
		this.PlanetGUID = planetGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderQueuePlanetColonizationConstruction.AuthenticationPath;
		}
	}

	public GameEntityGUID ContextGUID { get; set; }

	public StaticString ConstructibleElementName { get; set; }

	public GameEntityGUID PlanetGUID { get; set; }

	public GameEntityGUID ConstructionGameEntityGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ContextGUID);
		writer.Write((string)this.ConstructibleElementName ?? string.Empty);
		writer.Write((ulong)this.PlanetGUID);
		writer.Write((ulong)this.ConstructionGameEntityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ContextGUID = reader.ReadUInt64();
		this.ConstructibleElementName = reader.ReadString();
		this.PlanetGUID = reader.ReadUInt64();
		this.ConstructionGameEntityGUID = reader.ReadUInt64();
	}
}
