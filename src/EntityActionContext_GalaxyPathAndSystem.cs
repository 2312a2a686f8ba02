/*
 * Extends the galaxy path context with a colonized star system. The system is stored by GUID and
 * turned back into the entity in Load. The binary form is the base path and flag followed by the
 * system GUID. The store keeps the GUID as an attribute next to the base data.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System.IO;

public class EntityActionContext_GalaxyPathAndSystem : EntityActionContext_GalaxyPath
{
	/// <summary>
	/// Backing field. The property setter keeps ColonizedStarSystemGUID in step with it.
	/// </summary>
	private ColonizedStarSystem colonizedStarSystem;

	public EntityActionContext_GalaxyPathAndSystem(ColonizedStarSystem colonizedStarSystem, GalaxyPath path) : base(path)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_GalaxyPathAndSystem()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);

		this.ColonizedStarSystemGUID = serializer.SerializeAttribute<GameEntityGUID>("ColonizedStarSystemGUID", this.ColonizedStarSystemGUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	public GameEntityGUID ColonizedStarSystemGUID { get; private set; }


	public ColonizedStarSystem ColonizedStarSystem
	{
		get
		{
			return this.colonizedStarSystem;
		}
		private set
		{
			this.colonizedStarSystem = value;
			// A null system sets the GUID to Zero, which is how Dispose clears both values.
			this.ColonizedStarSystemGUID = value != null ? value.GUID : GameEntityGUID.Zero;
		}
	}


	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}

		// The GUID must be non-zero before the lookup. Deserialization alone sets only the GUID,
		// not the system.
		Game.Assert(this.ColonizedStarSystemGUID != GameEntityGUID.Zero, "{0} has an invalid GameEntityGUID",
			new object[] { this.GetType() });

		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

		ColonizedStarSystem colonizedStarSystem;

		// If the lookup fails, the method logs a warning and returns false, and the system stays
		// unset.
		if (gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(this.ColonizedStarSystemGUID, out colonizedStarSystem))
		{
			this.ColonizedStarSystem = colonizedStarSystem;
		}
		else
		{
			Game.LogWarning("Could not retrieve entity #{0}", this.ColonizedStarSystemGUID);
			return false;
		}

		return true;
	}


	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);

		writer.Write(this.ColonizedStarSystemGUID);
	}


	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);

		// Only the GUID is read here. The system itself stays null until Load runs.
		this.ColonizedStarSystemGUID = reader.ReadUInt64();
	}


	public override void Dispose()
	{
		base.Dispose();

		this.ColonizedStarSystem = null;
	}
}
