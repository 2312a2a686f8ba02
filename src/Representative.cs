/*
 * Holds one council member's affinity and politics. A save keeps only the council owner's GUID,
 * and OnLoad uses it to find the council again through the entity repository. Dispose drops the
 * council and politics references.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;

public class Representative : ISerializable, IDisposable
{
	private bool disposed;
	private GameEntityGUID ownerGuid;
	public Representative(Council council, StaticString affinity, PoliticsDefinition politicsDefinition)
	{
		this.Council = council;
		this.Affinity = affinity;
		this.Politics = politicsDefinition;
	}
	protected Representative()
	{
	}
	public Council Council
	{
		get;
		private set;
	}
	public StaticString Affinity
	{
		get;
		set;
	}
	public PoliticsDefinition Politics
	{
		get;
		private set;
	}
	public void Dispose()
	{
		this.Dispose(true);
	}
	public void OnLoad()
	{
		// Rebinds when no council is set or its owner's GUID differs; if the lookup fails, Council
		// is left as it was. The found entity must be an ICouncilOwner.
		if (this.Council == null || this.Council.Owner.GUID != this.ownerGuid)
		{
			IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity;
			if (service.TryGetValue(this.ownerGuid, out gameEntity))
			{
				this.Council = ((ICouncilOwner)gameEntity).GetCouncil();
			}
		}
	}
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Writes the live council owner's GUID when there is one; on read, the stored value is
		// kept for OnLoad.
		this.ownerGuid = (GameEntityGUID)serializer.SerializeAttribute<ulong>("Owner", (ulong)((this.Council != null) ? this.Council.Owner.GUID : this.ownerGuid));
	}
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// Politics is serialized through a database element wrapper, and its Element is read back
		// afterwards.
		DatabaseElementSerializer<PoliticsDefinition> element = new DatabaseElementSerializer<PoliticsDefinition>(this.Politics, Databases.GetDatabase<PoliticsDefinition>(false));
		element = serializer.SerializeElement<DatabaseElementSerializer<PoliticsDefinition>>("Politics", element);
		this.Politics = element.Element;
	}
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.Council = null;
			this.Politics = null;
			this.disposed = true;
		}
	}
}
