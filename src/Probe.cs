/*
 * Models an empire-owned entity that moves across the galaxy and supplies vision and fog of war.
 * It is backed by a simulation object whose properties give its vision range, fog range, vision
 * strength and speed, and the constructor builds that object from a descriptor looked up under a
 * fixed class name. Movement runs OnStartMove, then any number of UpdateMove calls, then
 * OnStopMove, and each step marks vision, visibility and fog dirty. Fog changes are kept as a diff
 * of old and new radius and position. After deserialization, Load must run to restore the empire
 * and rebind visibility.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

public class Probe : SimulationObjectWrapper, IVisibleMovableGameEntityWithVision, IVisionEntityController, IGalaxyEntityMappingOverride, IEntityActionInitiator, IMovableGameEntityWithVision, IVisibleEntity, IGameEntityWithVision, IGameEntityWithGalaxyPosition, IVisionEntity, IFogOfWarProviderEntity, IGameEntity, IEmpireProvider
{
	public Probe(GameEntityGUID guid, Empire empire) : base(string.Format("Probe#{0}", guid))
	{
		this.Empire = empire;
		this.GUID = guid;
		IGameService service = Services.GetService<IGameService>();
		// Visibility is sized by the current game's empire count.
		this.Visibility = new EntityVisibility(((Game)service.Game).EmpiresCount);
		this.BuildSimulationObject();
	}
	protected Probe()
	{
	}
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
	}
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.GalaxyPosition = serializer.SerializeElement<GalaxyPosition>("GalaxyPosition", this.GalaxyPosition);
		// Stored through a SerializableVector3 wrapper and cast back to Vector3.
		this.Direction = (Vector3)serializer.SerializeElement<SerializableVector3>("Direction", new SerializableVector3(this.Direction));
		this.RemainingLifetime = serializer.SerializeElement<int>("RemainingLifetime", this.RemainingLifetime);
		this.Visibility = serializer.SerializeElement<EntityVisibility>("Visibility", this.Visibility);
		this.VisionActive = serializer.SerializeElement<bool>("VisionActive", this.VisionActive);
		this.FogOfWarActive = serializer.SerializeElement<bool>("FogOfWarActive", this.FogOfWarActive);
		this.IsMoving = serializer.SerializeElement<bool>("IsMoving", this.IsMoving);
		// After a load, the previous position equals the current one.
		this.ForcePreviousGalaxyPosition(this.GalaxyPosition);
	}
	GalaxyPosition IMovableGameEntityWithVision.PreviousGalaxyPosition
	{
		get;
		set;
	}
	public bool VisionActive
	{
		get;
		set;
	}
	public bool VisionDirty
	{
		get;
		set;
	}
	public float VisionRange
	{
		get
		{
			return base.GetPropertyValue(SimulationProperties.Probe.VisionRange);
		}
	}
	/// <summary>
	/// The getter and the setter both use the probe vision range property.
	/// </summary>
	float IVisionEntityController.VisionRange
	{
		get
		{
			return base.GetPropertyValue(SimulationProperties.Probe.VisionRange);
		}
		set
		{
			// Changing the range marks vision dirty and refreshes the simulation object.
			base.SetPropertyBaseValue(SimulationProperties.Probe.VisionRange, value);
			this.VisionDirty = true;
			this.Refresh(false);
		}
	}
	public EntityVisibility Visibility
	{
		get;
		set;
	}
	public bool VisibilityActive
	{
		get
		{
			return true;
		}
	}
	public bool VisibilityDirty
	{
		get;
		set;
	}
	/// <summary>
	/// The probe is always visibility-active but has no visibility radius of its own.
	/// </summary>
	public float VisibilityRadius
	{
		get
		{
			return 0f;
		}
	}
	public bool FogOfWarActive
	{
		get;
		set;
	}
	public bool FogOfWarDirty
	{
		get;
		set;
	}
	public float FogOfWarRadius
	{
		get
		{
			// Never smaller than the vision range: vision 5 with fog range 3 gives 5, and vision 2
			// with fog range 6 gives 6.
			return Mathf.Max(this.VisionRange, base.GetPropertyValue(SimulationProperties.Probe.FogOfWarRange));
		}
	}
	float IVisionEntityController.FogOfWarRadius
	{
		get
		{
			return this.FogOfWarRadius;
		}
		set
		{
			// Only the fog range property changes, so the effective radius still cannot drop below
			// the vision range.
			base.SetPropertyBaseValue(SimulationProperties.Probe.FogOfWarRange, value);
			this.SetFogOfWarDirty();
			this.Refresh(false);
		}
	}
	public VisibilityController.FogOfWarDiff FogOfWarDiffData
	{
		get;
		private set;
	}
	public float AntiVisionStrength
	{
		get
		{
			return 0f;
		}
	}
	public float VisionStrength
	{
		get
		{
			// Zero before a simulation object exists.
			if (base.SimulationObject == null)
			{
				return 0f;
			}
			return base.GetPropertyValue(SimulationProperties.Probe.VisionStrength);
		}
	}
	public bool CanShareVision
	{
		get
		{
			return true;
		}
	}
	public void ForcePreviousGalaxyPosition(GalaxyPosition galaxyPosition)
	{
		((IMovableGameEntityWithVision)this).PreviousGalaxyPosition = galaxyPosition;
	}
	public void SetVisionActive(bool visionActive, bool fogOfWarProviderActive)
	{
		this.VisionActive = visionActive;
		this.FogOfWarActive = fogOfWarProviderActive;
	}
	public void SetVisionAndFogOfWarDirty()
	{
		this.VisionDirty = true;
		this.VisibilityDirty = true;
		this.SetFogOfWarDirty();
	}
	public void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff)
	{
		// If a fog change is already pending, the visibility service refreshes fog for this probe
		// before the stored diff is replaced.
		if (this.FogOfWarDirty)
		{
			IVisibilityService service = Services.GetService<IVisibilityService>();
			Game.AssertNotNull<IVisibilityService>(service);
			service.ForceRefreshFogOfWar(this);
		}
		this.FogOfWarDiffData = fogOfWarDiff;
		this.FogOfWarDirty = true;
	}
	public void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition)
	{
		if (this.FogOfWarDirty)
		{
			IVisibilityService service = Services.GetService<IVisibilityService>();
			Game.AssertNotNull<IVisibilityService>(service);
			service.ForceRefreshFogOfWar(this);
		}
		// The old radius and position are the previous diff's new ones. Example: a previous diff
		// ending at radius 4 at P1, followed by radius 6 at P2, gives old 4 at P1 and new 6 at P2.
		this.FogOfWarDiffData = new VisibilityController.FogOfWarDiff(this.FogOfWarDiffData.NewFogOfWarRadius, newRadius, this.FogOfWarDiffData.NewGalaxyPosition, newGalaxyPosition);
		this.FogOfWarDirty = true;
	}
	public void SetFogOfWarDirty()
	{
		// Builds the diff from the current fog radius and position.
		this.SetFogOfWarDirty(this.FogOfWarRadius, this.GalaxyPosition);
	}
	public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders)
	{
	}
	public event EventHandler PositionChanged;
	public event System.Action RemainingLifetimeChanged;
	public Empire Empire
	{
		get;
		private set;
	}
	public int EmpireIndex
	{
		get
		{
			if (this.Empire == null)
			{
				// Returns -1 when no empire is set.
				return -1;
			}
			return this.Empire.Index;
		}
	}
	public GameEntityGUID GUID
	{
		get;
		private set;
	}
	public GalaxyPosition GalaxyPosition
	{
		get;
		set;
	}
	public Vector3 Direction
	{
		get;
		set;
	}
	private int remainingLifetime;
	public int RemainingLifetime
	{
		get
		{
			return this.remainingLifetime;
		}
		set
		{
			// The event fires on every set, even when the value is unchanged.
			this.remainingLifetime = value;
			if (this.RemainingLifetimeChanged != null)
			{
				this.RemainingLifetimeChanged();
			}
		}
	}
	public float Speed
	{
		get
		{
			return base.GetPropertyValue(SimulationProperties.Probe.Speed);
		}
	}
	public bool IsMoving
	{
		get;
		private set;
	}
	/// <summary>
	/// Static, so it is shared by all probes.
	/// </summary>
	public static float SpeedMultiplier = 1f;
	private static readonly StaticString SimulationClass = "ClassProbe";
	public void Load(Empire empire)
	{
		this.Empire = empire;
		this.Visibility.Load(this);
		// The cast requires the owner to be a MajorEmpire; the probe is then exposed on that
		// empire's layer.
		this.Visibility.SetLayer((MajorEmpire)this.Empire, EntityVisibility.Layer.Exposed, false, false);
	}
	public bool TryResolve(out string mappingName)
	{
		// Always succeeds with the simulation class name.
		mappingName = Probe.SimulationClass;
		return true;
	}
	public bool TryResolve(out InterpreterContext context)
	{
		// Registers GUID and EmpireIndex in a fresh context and always succeeds.
		context = new InterpreterContext();
		context.Register("GUID", this.GUID);
		context.Register("EmpireIndex", this.EmpireIndex);
		return true;
	}
	public void OnStartMove()
	{
		// Start and stop must alternate; the assertions check IsMoving on each side.
		Game.Assert(!this.IsMoving);
		this.IsMoving = true;
		this.SetVisionAndFogOfWarDirty();
	}
	public void OnStopMove()
	{
		Game.Assert(this.IsMoving);
		this.IsMoving = false;
		this.SetVisionAndFogOfWarDirty();
	}
	public void UpdateMove(GalaxyPosition galaxyPosition)
	{
		Game.Assert(this.IsMoving);
		this.GalaxyPosition = galaxyPosition;
		this.SetVisionAndFogOfWarDirty();
		// Position listeners are told only after the dirty flags are set.
		if (this.PositionChanged != null)
		{
			this.PositionChanged(this, new EventArgs());
		}
	}
	public Empire GetEmpire()
	{
		return this.Empire;
	}
	public override string ToString()
	{
		return "Probe#" + this.GUID;
	}
	private void BuildSimulationObject()
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor = null;
		if (database.TryGetValue(Probe.SimulationClass, out descriptor))
		{
			base.SimulationObject.AddDescriptor(descriptor);
		}
		else
		{
			// A missing descriptor is logged and construction continues, so the object is
			// refreshed without it.
			Diagnostics.LogError("The descriptor '{0}' cannot be found in the database", new object[]
			{
				Probe.SimulationClass
			});
		}
		this.Refresh(true);
	}
}
