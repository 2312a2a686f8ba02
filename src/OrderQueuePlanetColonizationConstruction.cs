/*
 * Carries the star system's context, the constructible's name, the planet to colonize, the
 * construction's GUID and a list of extra GUIDs, packed in that order. The layout matches
 * OrderQueueConstruction's, with the planet in place of the target, and the list is sent as a
 * count and then 8 bytes per GUID.
 */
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

	/// <summary>
	/// Sets only context, name and planet, and the construction GUID and extra GUIDs are assigned
	/// afterwards.
	/// </summary>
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

	/// <summary>
	/// The GUIDs the server reserves for what the construction spawns (its element's AdditionalGUIDsCount).
	/// </summary>
	public GameEntityGUID[] AdditionalGUIDs { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ContextGUID);
		writer.Write((string)this.ConstructibleElementName ?? string.Empty);
		writer.Write((ulong)this.PlanetGUID);
		writer.Write((ulong)this.ConstructionGameEntityGUID);
		// A null list is written as count 0 and comes back as an empty array, while three GUIDs
		// would write 3, then 24 bytes.
		GameEntityGUID[] additionalGUIDs = this.AdditionalGUIDs ?? new GameEntityGUID[0];
		writer.Write(additionalGUIDs.Length);
		for (int index = 0; index < additionalGUIDs.Length; index++)
		{
			writer.Write((ulong)additionalGUIDs[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ContextGUID = reader.ReadUInt64();
		this.ConstructibleElementName = reader.ReadString();
		this.PlanetGUID = reader.ReadUInt64();
		this.ConstructionGameEntityGUID = reader.ReadUInt64();
		int count = reader.ReadInt32();
		// Pack never writes a negative count, so one here ends the read with EndOfStreamException.
		if (count < 0)
		{
			throw new EndOfStreamException();
		}
		this.AdditionalGUIDs = new GameEntityGUID[count];
		for (int index = 0; index < count; index++)
		{
			this.AdditionalGUIDs[index] = reader.ReadUInt64();
		}
	}
}
