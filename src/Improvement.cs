using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Something built into a star system; its descriptors apply to the system it stands in.
/// </summary>
public abstract class Improvement : SimulationObjectWrapper, IGameEntity
{
	protected Improvement(GameEntityGUID guid, StaticString name) : base(name)
	{
		this.GUID = guid;
	}

	protected Improvement()
	{
	}

	public GameEntityGUID GUID { get; private set; }

	// The object the improvement stands in (its star system).
	public SimulationObjectWrapper Context { get; set; }

	// An eternal improvement is never destroyed nor given away with the system.
	public bool IsEternal { get; set; }

	public bool IsDestructible()
	{
		return !this.IsEternal;
	}

	// The definition (or recipe) the improvement was built from.
	public virtual IConstructible Constructible
	{
		get
		{
			return null;
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.IsEternal = serializer.SerializeAttribute<bool>("IsEternal", this.IsEternal);
	}

	public StaticString DefaultClass
	{
		get
		{
			return (this.Constructible != null) ? this.Constructible.DefaultClass : StaticString.Empty;
		}
	}

	public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (this.Constructible == null)
		{
			return new SimulationDescriptor[0];
		}
		return this.Constructible.GetDescriptors();
	}
}
