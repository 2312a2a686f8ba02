/*
 * Tracks one empire's rooting claim on a galaxy node. It holds a RootingValue between 0 and 1, the
 * owning empire, and the colonized star system found at that node, and it adds vision and fog of
 * war while owned. Bind and Unbind attach and detach an owner, switching visibility registration
 * on or off; BindAndComplete also sets full rooting and registers with the owner's interior
 * department. UpdateRootsDecay lowers the value while a non-friendly empire holds the colony and
 * unbinds at zero. Only RootingValue and the owner index are saved, so after loading Load(node)
 * and then LoadGame(game) restore the node, owner and colony.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class SpaceRoots : ISerializable, IGameEntityWithVision, IDisposable, IGameEntityWithGalaxyPosition, IVisionEntity, IFogOfWarProviderEntity, IGameEntity, IEmpireProvider
{
	public SpaceRoots()
	{
		this.visibilityService = null;
		// An index of -1 means no empire.
		this.rootsOwnerIndex = -1;
		this.empireWhoCausedDecayIndex = -1;
		this.empireWhoCausedDecay = null;
		this.departmentOfTheInterior = null;
	}

	/// <summary>
	/// Raised on every SetRootingValue call, even when the value does not change.
	/// </summary>
	public event Action OnRootingChanged;

	public bool VisionActive { get; set; }

	public bool VisionDirty { get; set; }

	public float VisionRange
	{
		get
		{
			return 10f;
		}
	}

	public bool FogOfWarActive { get; set; }

	public bool FogOfWarDirty { get; set; }

	public float FogOfWarRadius
	{
		get
		{
			return 10f;
		}
	}

	public VisibilityController.FogOfWarDiff FogOfWarDiffData { get; private set; }

	public float VisionStrength
	{
		get
		{
			return 0f;
		}
	}

	public bool CanShareVision
	{
		get
		{
			return true;
		}
	}

	Empire IEmpireProvider.Empire
	{
		get
		{
			return this.Owner;
		}
	}

	/// <summary>
	/// Requires Node to be set.
	/// </summary>
	public GalaxyPosition GalaxyPosition
	{
		get
		{
			return this.Node.GalaxyPosition;
		}
	}

	public GameEntityGUID GUID
	{
		get
		{
			return GameEntityGUID.Zero;
		}
	}

	/// <summary>
	/// Fetched lazily; if the service is unavailable this stays null and the lookup is retried on
	/// the next access.
	/// </summary>
	private IVisibilityService VisibilityService
	{
		get
		{
			if (this.visibilityService == null)
			{
				this.visibilityService = Services.GetService<IVisibilityService>();
			}
			return this.visibilityService;
		}
	}

	public Empire Owner { get; private set; }

	public float RootingValue { get; private set; }

	public GameNode Node { get; set; }

	public bool IsBeingRooted { get; set; }

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public Empire EmpireWhoCausedDecay
	{
		get
		{
			return this.empireWhoCausedDecay;
		}
		// Keeps the index in step with the reference so LoadGame can look the empire up again by
		// index.
		set
		{
			this.empireWhoCausedDecay = value;
			if (value != null)
			{
				this.empireWhoCausedDecayIndex = value.Index;
			}
			else
			{
				this.empireWhoCausedDecayIndex = -1;
			}
		}
	}

	/// <summary>
	/// Turns off vision and fog and unregisters from the department, but leaves Owner in place.
	/// </summary>
	public void Unregister()
	{
		this.SetVisionActive(false, false);
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.Unregister(this);
		}
	}

	public void Load(GameNode node)
	{
		this.Node = node;
		StarSystemNode starSystemNode = node as StarSystemNode;
		if (starSystemNode != null)
		{
			// Colonization changes at a star system node refresh ColonizedStarSystem; Dispose
			// removes this subscription.
			starSystemNode.OnColonizationChanged += new StarSystemNode.ColonizationChangedEventHandler(this.StarSystemNode_OnColonizationChanged);
		}
	}

	public void LoadGame(Game game)
	{
		// The owner index is only read from a save when RootingValue > 0, so LoadGame applies only
		// to rooted entries.
		Game.Assert(this.rootsOwnerIndex != -1, "LoadGame cannot be called on a root where ownerIndex == -1");
		this.Bind(game.Empires[this.rootsOwnerIndex]);
		if (this.empireWhoCausedDecayIndex != -1)
		{
			this.empireWhoCausedDecay = game.Empires[this.empireWhoCausedDecayIndex];
		}
		this.UpdateColonizedStarSystem();
	}

	/// <summary>
	/// Rebinding the same owner is a no-op. Switching owners tears down the old owner's
	/// registration first. A null owner leaves the index at -1 and vision off.
	/// </summary>
	public void Bind(Empire owner)
	{
		if (this.Owner == owner)
		{
			return;
		}
		if (this.Owner != null)
		{
			this.Unregister();
			this.Owner = null;
			this.departmentOfTheInterior = null;
		}
		this.Owner = owner;
		this.rootsOwnerIndex = ((owner != null) ? owner.Index : -1);
		if (this.Owner != null)
		{
			this.departmentOfTheInterior = this.Owner.GetAgency<DepartmentOfTheInterior>();
			Game.AssertNotNull(this.departmentOfTheInterior);
			this.SetVisionActive(true, true);
		}
	}

	public void BindAndComplete(Empire owner)
	{
		// Completing during rooting cancels the current owner's pending RootNodeFleetAction for a
		// fleet at this node.
		if (this.IsBeingRooted)
		{
			Game.AssertNotNull(this.Owner);
			DepartmentOfLabour agency = this.Owner.GetAgency<DepartmentOfLabour>();
			Game.AssertNotNull(agency);
			agency.ClientCancelActions((EntityAction action) => action is RootNodeFleetAction && ((RootNodeFleetAction)action).Fleet.NodePosition == this.Node.NodePosition);
		}
		this.SetRootingValue(1f);
		this.Bind(owner);
		// Bind only sets the department for a non-null owner, so owner must be non-null here.
		this.departmentOfTheInterior.Register(this);
		this.UpdateColonizedStarSystem();
	}

	public void Unbind()
	{
		this.Bind(null);
		this.SetRootingValue(0f);
		this.ColonizedStarSystem = null;
	}

	public void SetVisionActive(bool visionActive, bool fogOfWarProviderActive)
	{
		this.VisionActive = visionActive;
		this.FogOfWarActive = fogOfWarProviderActive;
		// Without the service, the flags are still set and the entry is still marked dirty.
		if (this.VisibilityService != null)
		{
			if (visionActive)
			{
				this.VisibilityService.AddGameEntityWithVision(this);
			}
			else
			{
				this.VisibilityService.RemoveGameEntityWithVision(this);
			}
		}
		this.SetVisionAndFogOfWarDirty();
	}

	public void SetVisionAndFogOfWarDirty()
	{
		this.VisionDirty = true;
		this.SetFogOfWarDirty();
	}

	public void SetFogOfWarDirty()
	{
		// Fog is marked dirty only for an owned entry on a node; otherwise FogOfWarDirty keeps its
		// current value.
		if (this.Node != null && this.Owner != null)
		{
			this.SetFogOfWarDirty(this.FogOfWarRadius, this.Node.GalaxyPosition);
		}
	}

	public void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition)
	{
		// Passes the previous diff's new position together with the given one.
		this.FogOfWarDiffData = new VisibilityController.FogOfWarDiff(0f, newRadius, this.FogOfWarDiffData.NewGalaxyPosition, newGalaxyPosition);
		this.FogOfWarDirty = true;
	}

	public void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff)
	{
		this.FogOfWarDiffData = fogOfWarDiff;
		this.FogOfWarDirty = true;
	}

	public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders)
	{
	}

	public void SetRootingValue(float value)
	{
		// Clamped into 0..1, so 1.3 becomes 1 and -0.2 becomes 0.
		this.RootingValue = Mathf.Clamp01(value);
		if (this.OnRootingChanged != null)
		{
			this.OnRootingChanged();
		}
	}

	public void UpdateRootsDecay(float decreasePerTurn)
	{
		// No decay while rooting is in progress. With no culprit, decay starts only if the
		// colony's empire exists and is not a friend, and that empire becomes the culprit. A known
		// culprit is cleared, with no decay, once the owner or a now-friendly culprit holds the
		// colony.
		if (this.IsBeingRooted)
		{
			return;
		}
		if (this.EmpireWhoCausedDecay == null)
		{
			if (this.ColonizedStarSystem == null || this.ColonizedStarSystem.Empire == null || this.IsRootFriendWith(this.ColonizedStarSystem.Empire))
			{
				return;
			}
			this.EmpireWhoCausedDecay = this.ColonizedStarSystem.Empire;
		}
		else if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.Empire != null)
		{
			if (this.ColonizedStarSystem.Empire == this.Owner)
			{
				this.EmpireWhoCausedDecay = null;
				return;
			}
			if (this.ColonizedStarSystem.Empire == this.EmpireWhoCausedDecay && this.IsRootFriendWith(this.ColonizedStarSystem.Empire))
			{
				this.EmpireWhoCausedDecay = null;
				return;
			}
		}
		float newRootingValue = this.RootingValue - decreasePerTurn;
		this.SetRootingValue(newRootingValue);
		// Tested on the unclamped value: for example, 0.1 minus 0.25 gives -0.15, the value is
		// stored as 0, and unrooting happens.
		if (newRootingValue <= 0f)
		{
			Game.AssertNotNull(this.EmpireWhoCausedDecay);
			float propertyValue = this.EmpireWhoCausedDecay.GetPropertyValue(SimulationProperties.Empire.UnrootedSystemsCount);
			// Credits the culprit with one more unrooted system before unbinding.
			this.EmpireWhoCausedDecay.SetPropertyBaseValue(SimulationProperties.Empire.UnrootedSystemsCount, propertyValue + 1f);
			this.EmpireWhoCausedDecay.Refresh(false);
			this.Unbind();
			this.EmpireWhoCausedDecay = null;
		}
	}

	public void OnLostRootsConnectivity()
	{
		if (this.ColonizedStarSystem != null && this.ColonizedStarSystem.Empire == this.Owner)
		{
			// Marks the owner as the cause of decay on its own colony, then unbinds.
			this.ColonizedStarSystem.SetEmpireWhoCausedDecay(this.Owner, this.Owner, false);
		}
		this.Unbind();
	}

	public bool IsRootFriendWith(Empire empire)
	{
		// Throws if there is no owner. The owner's own empire counts as a friend; any other empire
		// counts only if it holds the CanRootStarSystems diplomatic ability.
		if (this.Owner == null)
		{
			throw new InvalidOperationException(string.Format("{0} Owner is not set.", this));
		}
		if (empire == this.Owner)
		{
			return true;
		}
		return !(this.Owner == null) && DepartmentOfForeignAffairs.HasDiplomaticAbility(this.Owner, empire, DiplomaticAbilityDefinition.Names.CanRootStarSystems);
	}

	public void Dispose()
	{
		// Unlike Unbind, this leaves RootingValue unchanged.
		this.Bind(null);
		StarSystemNode starSystemNode = this.Node as StarSystemNode;
		if (starSystemNode != null)
		{
			starSystemNode.OnColonizationChanged -= new StarSystemNode.ColonizationChangedEventHandler(this.StarSystemNode_OnColonizationChanged);
		}
		this.Node = null;
		this.ColonizedStarSystem = null;
	}

	public override string ToString()
	{
		if (this.Node == null)
		{
			return base.ToString();
		}
		return "SpaceRoots of " + this.Node.ToString();
	}

	public void UpdateColonizedStarSystem()
	{
		if (this.Node == null)
		{
			return;
		}
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		ColonizedStarSystem colonizedStarSystem;
		// Whatever TryGetColony writes to the out value, even on a failed lookup, becomes
		// ColonizedStarSystem.
		service.TryGetColony(this.Node.NodePosition, out colonizedStarSystem);
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	private void StarSystemNode_OnColonizationChanged(object sender)
	{
		this.UpdateColonizedStarSystem();
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// RootingValue is handled first so a reader knows whether an owner index follows; unrooted
		// entries keep the -1 set by the constructor.
		this.RootingValue = serializer.SerializeAttribute<float>("RootingValue", this.RootingValue);
		if (this.RootingValue > 0f)
		{
			this.rootsOwnerIndex = serializer.SerializeAttribute<int>("RootsOwnerIndex", this.rootsOwnerIndex);
		}
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	private IVisibilityService visibilityService;

	private int rootsOwnerIndex;

	private int empireWhoCausedDecayIndex;

	private Empire empireWhoCausedDecay;

	private DepartmentOfTheInterior departmentOfTheInterior;
}
