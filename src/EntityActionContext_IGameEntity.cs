/*
 * Base context for actions on a single game entity, kept both as a reference and as that entity's
 * GUID. Only the GUID is serialized. Load then looks the GUID up in the entity repository to
 * restore the reference. A context read from a stream or store therefore needs Load before its
 * entity can be used.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System.IO;

public class EntityActionContext_IGameEntity : EntityActionContext
{
	/// <summary>
	/// Backing field. Assign it through the IGameEntity property so that GUID stays in sync.
	/// </summary>
	private IGameEntity privateGameEntity;

	/**
	 * This constructor should never be called because it's only used to create instances when deserializing the
	 * object.
	 */ 
	public EntityActionContext_IGameEntity()
	{
	}


	public EntityActionContext_IGameEntity(IGameEntity entity)
	{
		if (entity == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The given IGameEntity cannot be null.");
		}

		this.IGameEntity = entity;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("EntityGUID", this.GUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public GameEntityGUID GUID { get; private set; }

	
	public IGameEntity IGameEntity
	{ 
		get
		{
			return this.privateGameEntity;
		}
		protected set
		{
			this.privateGameEntity = value;
			// A null entity sets the GUID to Zero, which is how Dispose clears it.
			this.GUID = value != null ? value.GUID : GameEntityGUID.Zero;
		}
	}


	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}

		// A Zero GUID is asserted against before the lookup.
		Game.Assert(this.GUID != GameEntityGUID.Zero, "{0} has an invalid GameEntityGUID", new object[] { this.GetType() });

		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

		IGameEntity entity;

		// If the lookup misses, the method logs a warning and returns false, and the entity stays
		// null. Subclass accessors cast with as, so an entity of the wrong type reads as null.
		if (gameEntityRepositoryService.TryGetValue(this.GUID, out entity))
		{
			this.IGameEntity = entity;
		}
		else
		{
			Game.LogWarning("Could not retrieve entity #{0}", this.GUID);
			return false;
		}

		return true;
	}


	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(this.GUID);
	}


	public override void Deserialize(BinaryReader reader)
	{
		this.GUID = reader.ReadUInt64();
	}


	public override string ToString()
	{
		if (this.IGameEntity != null)
		{
			return string.Format("{0} ({1})", this.IGameEntity, this.IGameEntity.GetType());
		}

		// Before Load, only the GUID is known, e.g. "Entity #42".
		return "Entity #" + this.GUID;
	}


	public override void Dispose()
	{
		base.Dispose();

		this.IGameEntity = null;
	}
}
