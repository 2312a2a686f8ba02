/*
 * Tracks a fleet as it moves across the galaxy: a FleetPosition holds its node, its movement and
 * its galaxy position. SetPosition docks the fleet into the orbit of the node it stands on and
 * marks visibility and vision dirty, so they are recomputed. A move runs through OnMoveToStart,
 * which records where the fleet came from, then UpdateMovement, which sets the interpolated
 * progress, then OnMoveToComplete, which lands the fleet on the start or goal node, and
 * OnMoveToEnd, which clears the movement. Assigning a hero makes the hero's simulation object a
 * child of the fleet and moves the hero ship into the garrison. Refresh notes the turn
 * invisibility began, so kills made while invisible are recorded with how long the fleet had been
 * hidden.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A garrison that moves through the galaxy: it has a position, a path, a hero, a visibility and the
/// state its fleet actions set on it (privateering, invisibility, minigame teams, ...).
/// </summary>
public class Fleet : Garrison, IVisibleEntity, IGameEntityWithVision, IEntityActionInitiator, IPathfindingDataProvider, IHeroAssignation, ICostResolutionContext, IGameEntityWithGalaxyPosition, ILocalManpowerHolder, IGalaxyEntityMappingOverride
{
	/// <summary>
	/// Serves as both the hero assignment name and its GUI element name.
	/// </summary>
	public static readonly StaticString HeroAssignmentName = new StaticString("Fleet");

	/// <summary>
	/// Load adds the class descriptor with this name when the fleet doesn't already carry it.
	/// </summary>
	public static readonly StaticString SimulationClass = new StaticString("ClassGarrisonFleet");

	/// <summary>
	/// A fleet carrying this tag is automated. An automated fleet can't be modified and can't
	/// receive a hero.
	/// </summary>
	public static readonly StaticString AutomatedFleetDescriptorName = new StaticString("FleetAutomated");

	/// <summary>
	/// These three tags are searched on every ship, including the hero ship, through AnyShipHasTag.
	/// </summary>
	public static readonly StaticString JuggernautTag = new StaticString("Juggernaut");

	public static readonly StaticString KamikazeTag = new StaticString("Kamikaze");

	public static readonly StaticString DestructionWeaponTag = new StaticString("DestructionWeapon");

	/// <summary>
	/// Holds one team per minigame. A null team is never stored: SetMinigameTeam removes the entry
	/// instead.
	/// </summary>
	private readonly Dictionary<GameEntityGUID, MinigameTeam> teamByMinigameGUID = new Dictionary<GameEntityGUID, MinigameTeam>();

	/// <summary>
	/// AddEmpireWithTraitors keeps this list free of nulls and duplicates, and RefreshTraitors
	/// drops empires that have been eliminated.
	/// </summary>
	private readonly List<Empire> empiresWithTraitors = new List<Empire>();

	// Command points of the enemy fleets destroyed while invisible, with how many turns the fleet
	// had been invisible then.
	private readonly List<KeyValuePair<int, float>> commandPointsDestroyedWhileInvisible = new List<KeyValuePair<int, float>>();

	/// <summary>
	/// Stays at -1 while the fleet is visible. Refresh sets it to the current turn the first time
	/// the fleet reads as invisible. For example, a fleet invisible from turn 12 that kills on turn
	/// 15 records the key 3.
	/// </summary>
	private int invisibleSinceTurn = -1;

	/// <summary>
	/// Keeps the last GUID registered for each action definition type, so registering again
	/// overwrites it.
	/// </summary>
	private readonly Dictionary<Type, ulong> entityActionGuidByDefinitionType = new Dictionary<Type, ulong>();

	/// <summary>
	/// The node the fleet stood on before its last move or position change. GetEscapeNode uses it
	/// as the node to retreat to. It is Invalid until first set.
	/// </summary>
	private NodePosition previousNodePosition = NodePosition.Invalid;

	/// <summary>
	/// Written when a move starts and by ForcePreviousGalaxyPosition.
	/// </summary>
	private GalaxyPosition previousGalaxyPosition;

	/// <summary>
	/// Backing field of AssignedHero. Its setter raises AssignedHeroChanged only when the hero
	/// actually changes.
	/// </summary>
	private Hero assignedHero;

	/// <summary>
	/// Recomputed by RefreshInfluence and None until then.
	/// </summary>
	private InfluenceStates influenceState;

	// For the serializer, which reads the GUID.
	private Fleet()
		: this(GameEntityGUID.Zero)
	{
	}

	/// <summary>
	/// The constructor builds a fleet that is not yet placed: it has an empty position, visibility
	/// sized for the current game's empires, and vision and visibility switched on.
	/// </summary>
	public Fleet(GameEntityGUID guid)
		: base(guid)
	{
		this.Position = new FleetPosition();
		// A new fleet is docking until it stands on its node (SetPosition).
		this.IsDocking = true;
		// The size comes from GetEmpiresCount, which gives 0 when no game is running.
		this.Visibility = new EntityVisibility(Fleet.GetEmpiresCount());
		// Subscribing here lets a layer change notify that an empire was seen.
		this.Visibility.OnLayerChanged += this.Visibility_OnLayerChanged;
		this.VisionActive = true;
		this.VisibilityActive = true;
		// Both start empty rather than null.
		this.PrivateerName = string.Empty;
		this.EmpireStateAtCreation = StaticString.Empty;
	}

	/// <summary>
	/// Describes how the empire of the system influencing the fleet's node relates to the fleet's
	/// empire.
	/// </summary>
	public enum InfluenceStates
	{
		None,
		Owner,
		Friendly,
		Neutral,
		Hostile
	}

	/// <summary>
	/// Every event below is raised from a method of this class after a null check, so raising an
	/// event with no subscribers does nothing.
	/// </summary>
	public event EventHandler AssignedHeroChanged;

	public event EventHandler<EventArgs> EmpireChanged;

	public event EventHandler FleetActionStatusChanged;

	public event EventHandler EncounterStateChanged;

	public event Action EncounterParticipationStateChanged;

	public event EventHandler OnShipsShipDesignChanged;

	public event EventHandler VisualChanged;

	public event EventHandler IonWaveFired;

	public event EventHandler Teleported;

	public event EventHandler OnMoveToFinished;

	public event EventHandler TradingRouteBlockadePowerChanged;

	public event EventHandler<FleetEventArgs> LastShipTransferredToFleet;

	public event EventHandler<FleetMoveToStartedEventArgs> OnMoveToStarted;

	public event EventHandler<FleetUsedPortalEventArgs> OnPortalPrepare;

	public event EventHandler<FleetUsedPortalEventArgs> OnPortalUsed;

	public event EventHandler<CuriosityExploredByFleetEventArgs> CuriosityExplored;

	public event EventHandler<DetectionProbeLaunchedByFleetEventArgs> DetectionProbeLaunched;

	public event EventHandler<MiningProbeLaunchedByFleetEventArgs> MiningProbeLaunched;

	public event EventHandler<PlanetColonizedByFleetEventArgs> PlanetColonized;

	public event EventHandler<MothershipReclaimStartedEventArgs> MothershipReclaimStarted;

	public event EventHandler<IVisibleEntityEventArgs> ServerVisibleEntitySeen;

	/// <summary>
	/// The galaxy position and the movement state are both read through this object.
	/// </summary>
	public FleetPosition Position { get; private set; }

	public GalaxyPosition GalaxyPosition
	{
		get
		{
			return this.Position.GalaxyPosition;
		}
	}

	public GalaxyPath Path { get; set; }

	public EntityVisibility Visibility { get; private set; }

	public bool VisibilityActive { get; set; }

	public bool VisibilityDirty { get; set; }

	public bool VisionActive { get; set; }

	public bool VisionAndFogOfWarDirty { get; private set; }

	/// <summary>
	/// This is an alias: reading or setting it uses the same flag as VisionAndFogOfWarDirty.
	/// </summary>
	public bool VisionDirty
	{
		get
		{
			return this.VisionAndFogOfWarDirty;
		}
		set
		{
			this.VisionAndFogOfWarDirty = value;
		}
	}

	public bool CanShareVision
	{
		get
		{
			return true;
		}
	}

	// Nothing draws the fog of war here: a fleet never asks for its fog to be refreshed.
	public bool FogOfWarActive
	{
		get
		{
			return false;
		}
	}

	public bool FogOfWarDirty { get; set; }

	public VisibilityController.FogOfWarDiff FogOfWarDiffData { get; private set; }

	/// <summary>
	/// Read from the simulation on each access. CachedVisionStrength is a separate value that
	/// callers set.
	/// </summary>
	public float VisionStrength
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.VisionStrength);
		}
	}

	public float VisibilityRadius
	{
		get
		{
			return 0f;
		}
	}

	public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders)
	{
	}

	public int CachedVisionStrength { get; set; }

	public EffectZone EffectZone { get; set; }

	// The system whose influence covers the node the fleet stands on.
	public ColonizedStarSystem SystemWhichInfluences
	{
		get
		{
			// Only a fleet in orbit has a node. A fleet in movement gives null, so
			// RefreshInfluence returns None for it.
			GameNode node = this.Position.IsInOrbit ? this.GetGameNode() : null;
			return (node != null) ? node.SystemWhichInfluences : null;
		}
	}

	public InfluenceStates InfluenceState
	{
		get
		{
			return this.influenceState;
		}
	}

	public Hero AssignedHero
	{
		get
		{
			return this.assignedHero;
		}
		set
		{
			// The reference check keeps the event from firing when the same hero is assigned
			// again.
			if (this.assignedHero == value)
			{
				return;
			}
			this.assignedHero = value;
			this.OnAssignedHeroChanged();
		}
	}

	public StaticString AssignmentName
	{
		get
		{
			return Fleet.HeroAssignmentName;
		}
	}

	public StaticString AssignmentGuiElementName
	{
		get
		{
			return Fleet.HeroAssignmentName;
		}
	}

	/// <summary>
	/// The fleet's costs are paid from its empire's stocks.
	/// </summary>
	public SimulationObject StockLocationSimulationObject
	{
		get
		{
			// Returns null when the fleet has no empire.
			return (base.Empire != null) ? base.Empire.SimulationObject : null;
		}
	}

	public IGameEntity StockLocation
	{
		get
		{
			return base.Empire;
		}
	}

	public string UserName { get; set; }

	// The name the player gave the fleet and its docking are kept with the garrison's.
	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.UserName = serializer.SerializeAttribute<string>("UserName", this.UserName);
		this.IsDocking = serializer.SerializeAttribute<bool>("IsDocking", this.IsDocking);
	}

	// What each empire sees of the fleet is kept with its ships.
	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		serializer.SerializeElement<EntityVisibility>("Visibility", this.Visibility);
	}

	// A name the player gave the fleet wins over the generated one.
	public override string LocalizedName
	{
		get
		{
			return string.IsNullOrEmpty(this.UserName) ? base.LocalizedName : this.UserName;
		}
		set
		{
			base.LocalizedName = value;
		}
	}

	public string PrivateerName { get; set; }

	public StaticString EmpireStateAtCreation { get; set; }

	public int EmpireIndex
	{
		get
		{
			// Returns -1 without an empire. This index is passed into the pathfinding data.
			return (base.Empire != null) ? base.Empire.Index : -1;
		}
	}

	public IDictionary<GameEntityGUID, MinigameTeam> TeamByMinigameGUID
	{
		get
		{
			// Returns the dictionary itself, not a copy, so changes made through it change the
			// fleet.
			return this.teamByMinigameGUID;
		}
	}

	public List<Empire> EmpiresWithTraitors
	{
		get
		{
			// Returns the live list, so changes made through it change the fleet.
			return this.empiresWithTraitors;
		}
	}

	/// <summary>
	/// Only MarkAsDestroyed and OnDestroyed set this, and they set it to true.
	/// </summary>
	public bool IsDestroyed { get; private set; }

	public bool IsAutomated
	{
		get
		{
			// HasDescriptor searches the fleet's tags and gives false when there is no simulation
			// object.
			return this.HasDescriptor(Fleet.AutomatedFleetDescriptorName);
		}
	}

	public bool IsPrivateering { get; set; }

	public bool IsInvisible
	{
		get
		{
			// Flags stored as simulation properties count as true when the value is above zero.
			// The same rule holds for the flag properties below.
			return this.GetPropertyValue(SimulationProperties.Fleet.IsInvisible) > 0f;
		}
	}

	public bool InvisibilityDetected
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.InvisibilityDetected) > 0f;
		}
	}

	public bool IsSpawningWhileInvisible { get; private set; }

	public bool IsCamouflaged { get; set; }

	public bool IsAttachedToSystem { get; set; }

	/// <summary>
	/// True from construction and from PresetPosition until SetPosition places the fleet. The value
	/// is also saved and restored by SerializeAttributes.
	/// </summary>
	public bool IsDocking { get; set; }

	public bool IsColonizing { get; set; }

	public bool IsGuarding { get; set; }

	public bool IsInGroundBattle { get; set; }

	public bool IsLeeching { get; set; }

	public bool IsRooting { get; set; }

	public bool IsTerraforming { get; set; }

	public bool IsActivelyParticipatingInEncounter { get; set; }

	public bool HasBeenIntercepted { get; set; }

	public bool IsMoving
	{
		get
		{
			return this.Position.IsInMovement;
		}
	}

	public bool IsBusy
	{
		get
		{
			// The fleet is busy while moving, colonizing, in an encounter, in a ground battle or
			// terraforming. Guarding, leeching and rooting don't make it busy.
			return this.IsMoving || this.IsColonizing || this.IsInEncounter || this.IsInGroundBattle || this.IsTerraforming;
		}
	}

	public bool CanBeModified
	{
		get
		{
			// Read-only, destroyed, automated and disband-only fleets all refuse changes.
			return !this.IsReadOnly && !this.IsDestroyed && !this.IsAutomated && !this.IsDisbandOnly;
		}
	}

	public bool CanTakePartInBattle
	{
		get
		{
			// A fleet attached to a system whose CannotFightUnlessDetached value is above zero
			// can't fight until it detaches. An empty or destroyed fleet can't fight at all.
			return !this.IsDestroyed && !this.IsEmpty && !(this.CannotFightUnlessDetached && this.IsAttachedToSystem);
		}
	}

	public bool CannotFightUnlessDetached
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.CannotFightUnlessDetached) > 0f;
		}
	}

	public bool CannotMove
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.CannotMove) > 0f;
		}
	}

	public bool HasJuggernaut
	{
		get
		{
			// The search includes the hero ship, so a juggernaut hero ship counts.
			return this.AnyShipHasTag(Fleet.JuggernautTag);
		}
	}

	public bool IsKamikaze
	{
		get
		{
			return this.AnyShipHasTag(Fleet.KamikazeTag);
		}
	}

	public bool HasHonorFleetBonuses
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.HasHonorFleetBonuses) > 0f;
		}
	}

	public bool HasVisibleHonorAction
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.HasVisibleHonorAction) > 0f;
		}
	}

	public bool HasBonusesFromOrbit
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.HasBonusesFromOrbit) > 0f;
		}
	}

	public bool HasBonusesFromDestroyedPlanets
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.HasBonusesFromDestroyedPlanets) > 0f;
		}
	}

	public bool HasBonusesFromDepletion
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.HasBonusesFromDepletion) > 0f;
		}
	}

	/// <summary>
	/// A fleet shows a fake military power and health when it carries no real ships (only the hero).
	/// </summary>
	public bool HasFakeMilitaryPower
	{
		get
		{
			return this.ShipsCount == 0 && base.HeroShip != null;
		}
	}

	public bool HasFakeHealth
	{
		get
		{
			return this.HasFakeMilitaryPower;
		}
	}

	public SimulationDescriptor JuggernautFleetDestroyedPlanetsEffect { get; set; }

	public SimulationDescriptor JuggernautFleetDepletionPlanetsEffect { get; set; }

	public float AntiVisionStrength
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.AntiVisionStrength);
		}
	}

	public float VisionRange
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.VisionRange);
		}
	}

	public float ExpeditionPower
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.ExpeditionPower);
		}
	}

	public float CurrentMovementPoints
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Fleet.Movement);
		}
	}

	public static float SpeedMultiplier = 1f;

	public bool TryResolve(out string mappingName)
	{
		// Never gives a mapping name: it returns false with an empty string.
		mappingName = string.Empty;
		return false;
	}

	/// <summary>
	/// The visuals follow the displayed empire's faction (and the skin a content gave it).
	/// </summary>
	public bool TryResolve(out InterpreterContext context)
	{
		Empire displayedEmpire = base.DisplayedEmpire;
		if (displayedEmpire == null)
		{
			context = null;
			return false;
		}
		context = new InterpreterContext();
		// The faction's mapping is always registered. The custom skin is registered only when it
		// is non-empty.
		context.Register("AffinityMapping", displayedEmpire.ShortAffinityMapping);
		if (!string.IsNullOrEmpty(displayedEmpire.FactionShipsCustomSkin))
		{
			context.Register("CustomSkin", displayedEmpire.FactionShipsCustomSkin);
		}
		return true;
	}

	public Empire GetEmpire()
	{
		return base.Empire;
	}

	public GalaxyPosition GetGalaxyPosition()
	{
		return this.GalaxyPosition;
	}

	public void AssignHero(Hero hero)
	{
		// A null hero, or the hero already assigned, leaves everything unchanged.
		if (hero == null || this.AssignedHero == hero)
		{
			return;
		}
		// The current hero is released first, so its simulation child and hero ship don't stay
		// attached to the fleet.
		if (this.AssignedHero != null)
		{
			this.UnassignHero(this.AssignedHero);
		}
		this.BindHeroSimulation(hero);
		// Setting the property raises AssignedHeroChanged before the hero ship joins the garrison.
		this.AssignedHero = hero;
		base.HeroShip = hero.HeroShip;
		if (hero.HeroShip != null)
		{
			hero.HeroShip.SetGarrison(this);
		}
		// Refresh recomputes the fleet's properties with the hero's bonuses included.
		this.Refresh(false);
	}

	public void UnassignHero(Hero hero)
	{
		// Only the hero currently assigned can be removed. Any other hero is ignored.
		if (hero == null || this.AssignedHero != hero)
		{
			return;
		}
		this.UnbindHeroSimulation(hero);
		this.AssignedHero = null;
		// The hero ship is released only if it is still the fleet's hero ship.
		if (hero.HeroShip != null && base.HeroShip == hero.HeroShip)
		{
			base.HeroShip = null;
			hero.HeroShip.SetGarrison(null);
		}
		this.Refresh(false);
	}

	/// <summary>
	/// The hero's simulation object becomes a child of the fleet's, so its bonuses reach the ships.
	/// </summary>
	public void BindHeroSimulation(Hero hero)
	{
		if (hero != null)
		{
			this.AddChild(hero);
		}
	}

	public void UnbindHeroSimulation(Hero hero)
	{
		if (hero != null)
		{
			this.RemoveChild(hero);
		}
	}

	public void OnAssignedHeroChanged()
	{
		if (this.AssignedHeroChanged != null)
		{
			this.AssignedHeroChanged(this, EventArgs.Empty);
		}
	}

	public override void Load()
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor classDescriptor;
		// The class descriptor is added before base.Load, so the loaded simulation already carries
		// the fleet class. This step is skipped when there is no database.
		if (database != null && !this.HasDescriptor(Fleet.SimulationClass) && database.TryGetValue(Fleet.SimulationClass, out classDescriptor))
		{
			this.AddDescriptor(classDescriptor, false);
		}
		base.Load();
		// base.Load restores NodePosition, and Position must be synced from it or the galaxy
		// position would stay at its default.
		this.Position.SetNodePosition(base.NodePosition);
		this.Visibility.Load(this);
		this.VisibilityDirty = true;
	}

	/// <summary>
	/// Marks vision and visibility for recomputation once the whole game is loaded.
	/// </summary>
	public void LoadGame(Game game)
	{
		this.VisibilityDirty = true;
		this.VisionAndFogOfWarDirty = true;
	}

	// Another major empire that comes to see a major's fleet sees that empire, as it does through its systems.
	private void Visibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
	{
		IEventService eventService = Services.GetService<IEventService>();
		// Only a rise from below Visible to Visible or above sends the notification. A rise from
		// Visible to a higher layer doesn't send it again, and neither does a fall. The fleet's
		// own empire and non-major owners are skipped.
		if (this.Empire is MajorEmpire && e.MajorEmpire != this.Empire && e.Layer >= EntityVisibility.Layer.Visible && e.PreviousLayer < EntityVisibility.Layer.Visible && eventService != null)
		{
			eventService.Notify(new EventEmpireSeen(e.MajorEmpire, this.Empire, this, this));
		}
	}

	/// <summary>
	/// Sets the destroyed flag without running the base destruction.
	/// </summary>
	public void MarkAsDestroyed()
	{
		this.IsDestroyed = true;
	}

	public override void OnDestroyed()
	{
		this.IsDestroyed = true;
		base.OnDestroyed();
	}

	public void OnEmpireChanged()
	{
		// Visibility depends on the owning empire, so it is marked for recomputation before
		// listeners run.
		this.VisibilityDirty = true;
		if (this.EmpireChanged != null)
		{
			this.EmpireChanged(this, EventArgs.Empty);
		}
	}

	public void OnCompositionChanged()
	{
		// Forwards to the garrison, which reports the ship design change.
		base.NotifyShipsShipDesignChanged();
	}

	public void OnShipDesignChanged()
	{
		if (this.OnShipsShipDesignChanged != null)
		{
			this.OnShipsShipDesignChanged(this, EventArgs.Empty);
		}
	}

	public void OnVisualChanged()
	{
		if (this.VisualChanged != null)
		{
			this.VisualChanged(this, EventArgs.Empty);
		}
	}

	public void OnFleetActionStatusChanged()
	{
		if (this.FleetActionStatusChanged != null)
		{
			this.FleetActionStatusChanged(this, EventArgs.Empty);
		}
	}

	public void OnEncounterStateChanged(bool isInEncounter)
	{
		// The encounter state is stored before the event is raised, so handlers read the new
		// state.
		base.IsInEncounter = isInEncounter;
		if (this.EncounterStateChanged != null)
		{
			this.EncounterStateChanged(this, EventArgs.Empty);
		}
	}

	public void OnEncounterParticipationStateChanged(bool isActivelyParticipating)
	{
		// The new participation state is stored before the event is raised, so handlers read it.
		this.IsActivelyParticipatingInEncounter = isActivelyParticipating;
		if (this.EncounterParticipationStateChanged != null)
		{
			this.EncounterParticipationStateChanged();
		}
	}

	public void OnTradingRouteBlockadePowerChanged()
	{
		if (this.TradingRouteBlockadePowerChanged != null)
		{
			this.TradingRouteBlockadePowerChanged(this, EventArgs.Empty);
		}
	}

	public void OnServerVisibleEntitySeen(IVisibleEntityEventArgs e)
	{
		if (this.ServerVisibleEntitySeen != null)
		{
			this.ServerVisibleEntitySeen(this, e);
		}
	}

	public void OnLastShipTransferredToFleet(Fleet destinationFleet)
	{
		if (this.LastShipTransferredToFleet != null)
		{
			this.LastShipTransferredToFleet(this, new FleetEventArgs(destinationFleet));
		}
	}

	public void OnIonWaveFired()
	{
		if (this.IonWaveFired != null)
		{
			this.IonWaveFired(this, EventArgs.Empty);
		}
	}

	public void OnCuriosityExplored(Curiosity curiosity, double startTime, double endTime)
	{
		if (this.CuriosityExplored != null)
		{
			this.CuriosityExplored(this, new CuriosityExploredByFleetEventArgs(curiosity, startTime, endTime));
		}
	}

	public void OnDetectionProbeLaunched(GameNode node, double startTime, double endTime)
	{
		if (this.DetectionProbeLaunched != null)
		{
			this.DetectionProbeLaunched(this, new DetectionProbeLaunchedByFleetEventArgs(node, startTime, endTime));
		}
	}

	public void OnMiningProbeLaunched(Planet planet, double startTime, double endTime)
	{
		if (this.MiningProbeLaunched != null)
		{
			this.MiningProbeLaunched(this, new MiningProbeLaunchedByFleetEventArgs(planet, startTime, endTime));
		}
	}

	public void OnPlanetColonized(Planet planet, double startTime, double endTime)
	{
		if (this.PlanetColonized != null)
		{
			this.PlanetColonized(this, new PlanetColonizedByFleetEventArgs(planet, startTime, endTime));
		}
	}

	public void OnMothershipReclaimStarted(WreckedMothership wreckedMothership, double startTime, double endTime)
	{
		if (this.MothershipReclaimStarted != null)
		{
			this.MothershipReclaimStarted(this, new MothershipReclaimStartedEventArgs(wreckedMothership, startTime, endTime));
		}
	}

	public void OnMoveToStart(EntityActionContext_Movement movement)
	{
		// The node and the galaxy position are saved before SetMovement replaces the position,
		// which gives a retreat somewhere to return to.
		this.previousNodePosition = base.NodePosition;
		this.previousGalaxyPosition = this.Position.GalaxyPosition;
		// The movement starts from the progress the fleet had at departure, toward the goal.
		this.Position.SetMovement(new Movement(movement.StartPosition, movement.GoalPosition, movement.MovementProgressAtDeparture), movement.GoalPosition);
		if (this.OnMoveToStarted != null)
		{
			// The event carries the current game time and the progress the fleet will have on
			// arrival.
			this.OnMoveToStarted(this, new FleetMoveToStartedEventArgs(this, Game.Time, movement.MovementProgressAtArrival));
		}
	}

	/// <summary>
	/// The fleet reached the lane's end (or stopped on it): it now stands on the node it arrives at.
	/// </summary>
	public void OnMoveToComplete(NodePosition start, NodePosition goal, float progressAtArrival)
	{
		// Progress of 1 or more lands the fleet on the goal node. Anything less keeps it on the
		// start node. For example, a fleet stopped at 0.6 of the lane stays at start. SetPosition
		// is non-silent, so the fleet is refreshed.
		this.SetPosition((progressAtArrival >= 1f) ? goal : start, false);
	}

	public void OnMoveToEnd(NodePosition start, NodePosition goal, float progressAtArrival)
	{
		// Only clears the movement state. The node is placed by OnMoveToComplete.
		this.Position.UnsetMovement();
		if (this.OnMoveToFinished != null)
		{
			this.OnMoveToFinished(this, EventArgs.Empty);
		}
	}

	public void UpdateMovement(float progressAtDeparture, float progressAtArrival, float progress)
	{
		// Linear interpolation: with departure 0.2, arrival 0.8 and progress 0.5, the position
		// becomes 0.2 + 0.6 × 0.5 = 0.5. Each step marks vision and visibility dirty because the
		// fleet has moved.
		this.Position.SetMovementProgress(progressAtDeparture + (progressAtArrival - progressAtDeparture) * progress);
		this.VisibilityDirty = true;
		this.VisionAndFogOfWarDirty = true;
	}

	public void PortalPrepare(NodePosition start, NodePosition goal)
	{
		if (this.OnPortalPrepare != null)
		{
			this.OnPortalPrepare(this, new FleetUsedPortalEventArgs(this, Game.Time, start, goal));
		}
	}

	public void PortalUsed(NodePosition start, NodePosition goal)
	{
		// The fleet is moved to the goal before either notification, so listeners see its new
		// position.
		this.SetPosition(goal, false);
		if (this.OnPortalUsed != null)
		{
			this.OnPortalUsed(this, new FleetUsedPortalEventArgs(this, Game.Time, start, goal));
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventFleetUsedPortal(this.Empire, this, start, goal));
		}
	}

	/// <summary>
	/// A new fleet stands at its position and docks there once its visibility is known (OrderFinishDockingFleet).
	/// </summary>
	public void PresetPosition(NodePosition position)
	{
		// Sets the node without docking into its orbit, without recording a previous node and
		// without Refresh. SetPosition does all of those later.
		base.NodePosition = position;
		this.Position.SetNodePosition(position);
		this.IsDocking = true;
	}

	/// <summary>
	/// The fleet stands on the node: it leaves the node it was docked at and docks there.
	/// </summary>
	public void SetPosition(NodePosition position, bool silent)
	{
		// The old orbit must be read before NodePosition changes, or undocking would target the
		// new node.
		GameNode previousOrbit = this.GetGameNode();
		// The previous node changes only when the old position is valid and different. A repeated
		// SetPosition on the same node therefore keeps the escape node.
		if (base.NodePosition.IsValid && base.NodePosition != position)
		{
			this.previousNodePosition = base.NodePosition;
		}
		base.NodePosition = position;
		this.Position.SetNodePosition(position);
		// The fleet stands in its node's orbit: it leaves the one it was docked at.
		GameNode orbit = this.GetGameNode();
		this.IsDocking = false;
		if (previousOrbit != null && previousOrbit != orbit)
		{
			previousOrbit.UndockEntity(this);
		}
		// The Contains check prevents docking twice. A silent call docks without notification.
		if (orbit != null && !orbit.DockedEntities.Contains(this))
		{
			orbit.DockEntity(this, !silent);
		}
		this.VisibilityDirty = true;
		this.VisionAndFogOfWarDirty = true;
		// A silent call skips Refresh, so the caller must refresh later.
		if (!silent)
		{
			this.Refresh(false);
		}
	}

	public void Teleport(NodePosition position)
	{
		// SetPosition runs first, so Teleported listeners see the new node.
		this.SetPosition(position, false);
		if (this.Teleported != null)
		{
			this.Teleported(this, EventArgs.Empty);
		}
	}

	public NodePosition GetPreviousNodePosition()
	{
		return this.previousNodePosition;
	}

	public void ForcePreviousGalaxyPosition(GalaxyPosition galaxyPosition)
	{
		this.previousGalaxyPosition = galaxyPosition;
	}

	public GameNode GetEscapeNode()
	{
		// Returns null when there is no valid previous node or when it is the node the fleet
		// stands on.
		if (!this.previousNodePosition.IsValid || this.previousNodePosition == base.NodePosition)
		{
			return null;
		}
		// A temporary FleetPosition resolves the previous node into its orbit without touching the
		// fleet's own position.
		FleetPosition previous = new FleetPosition();
		previous.SetNodePosition(this.previousNodePosition);
		return previous.GetOrbit();
	}

	/// <summary>
	/// After a lost encounter the fleet falls back to the node it came from; false when it can't.
	/// </summary>
	public bool ApplyEncounterRetreat(Encounter encounter, GameNode escapeNode)
	{
		// A fleet that can't move, or that has nowhere to go, stays where it is.
		if (escapeNode == null || this.CannotMove)
		{
			return false;
		}
		// SetPosition records the node being fled as the new previous node.
		this.SetPosition(escapeNode.NodePosition, false);
		return true;
	}

	public void SetSpawningWhileInvisible(bool spawningWhileInvisible)
	{
		this.IsSpawningWhileInvisible = spawningWhileInvisible;
	}

	public void SetVisionAndFogOfWarDirty()
	{
		this.VisionAndFogOfWarDirty = true;
	}

	public bool RefreshInfluence(bool silent)
	{
		// Returns true only when the state changed. The checks run in order: None when there is no
		// influencing system or it has no owner, Owner for the fleet's own empire, Friendly when
		// that empire grants open borders, and otherwise Neutral.
		InfluenceStates previous = this.influenceState;
		if (this.SystemWhichInfluences == null || this.SystemWhichInfluences.Empire == null)
		{
			this.influenceState = InfluenceStates.None;
		}
		else if (this.SystemWhichInfluences.Empire == base.Empire)
		{
			this.influenceState = InfluenceStates.Owner;
		}
		else if (DepartmentOfForeignAffairs.HasDiplomaticAbility(this.SystemWhichInfluences.Empire, base.Empire, DiplomaticAbilityDefinition.Names.OpenBorders))
		{
			this.influenceState = InfluenceStates.Friendly;
		}
		else
		{
			this.influenceState = InfluenceStates.Neutral;
		}
		return previous != this.influenceState;
	}

	public void RefreshTraitors()
	{
		// Drops null entries and eliminated empires, then marks visibility dirty because traitors
		// affect what the fleet reveals.
		this.empiresWithTraitors.RemoveAll(empire => empire == null || empire.HasBeenEliminated);
		this.VisibilityDirty = true;
	}

	public void AddEmpireWithTraitors(Empire empire)
	{
		if (empire != null && !this.empiresWithTraitors.Contains(empire))
		{
			this.empiresWithTraitors.Add(empire);
		}
	}

	public MinigameTeam GetMinigameTeam(GameEntityGUID minigameGUID)
	{
		MinigameTeam team;
		return this.teamByMinigameGUID.TryGetValue(minigameGUID, out team) ? team : null;
	}

	public void SetMinigameTeam(GameEntityGUID minigameGUID, MinigameTeam team)
	{
		// A null team removes the entry, which keeps null out of the dictionary.
		if (team == null)
		{
			this.teamByMinigameGUID.Remove(minigameGUID);
			return;
		}
		this.teamByMinigameGUID[minigameGUID] = team;
	}

	public void FindNewMinigameTeams()
	{
		// Forgets every team the fleet had in every minigame.
		this.teamByMinigameGUID.Clear();
	}

	public void OnMinigameUpdated(Minigame minigame, MinigameTeam team)
	{
		this.SetMinigameTeam(minigame.GUID, team);
	}

	public void OnMinigameTerminated(Minigame minigame)
	{
		this.teamByMinigameGUID.Remove(minigame.GUID);
	}

	public void RegisterEntityActionGuid(Type definitionType, ulong entityActionGuid)
	{
		this.entityActionGuidByDefinitionType[definitionType] = entityActionGuid;
	}

	public ulong RetriveEntityActionGuid(Type definitionType)
	{
		ulong guid;
		// Returns 0 when no GUID was registered for the type.
		return this.entityActionGuidByDefinitionType.TryGetValue(definitionType, out guid) ? guid : 0UL;
	}

	public void AddExperienceToShips(float experience, bool silent)
	{
		foreach (Ship ship in base.ShipsIncludingHero)
		{
			// Adds the experience to the base value of every ship, including the hero ship. A
			// silent call skips the Refresh that applies it.
			ship.SetPropertyBaseValue(SimulationProperties.Ship.Experience, ship.GetPropertyBaseValue(SimulationProperties.Ship.Experience) + experience);
		}
		if (!silent)
		{
			this.Refresh(false);
		}
	}

	public float MilitaryPower(StaticString propertyName)
	{
		// Sums the property over all ships, including the hero ship. An empty fleet gives 0.
		float power = 0f;
		foreach (Ship ship in base.ShipsIncludingHero)
		{
			power += ship.GetPropertyValue(propertyName);
		}
		return power;
	}

	public float GetHighestVisualScore()
	{
		// Starting at 0 means an empty fleet, or ships whose scores are all negative, give 0.
		float best = 0f;
		foreach (Ship ship in base.ShipsIncludingHero)
		{
			best = Math.Max(best, ship.VisualImportanceScore);
		}
		return best;
	}

	// A fleet's troops are its ships' manpower, each ship holding up to its maximum.
	public float GetLocalManpowerStock()
	{
		return this.GetPropertyValue(SimulationProperties.Fleet.ShipManpowerStock);
	}

	public void SetLocalManpowerStock(float value)
	{
		// Fills ships in order, each up to its maximum. For example, 25 over three ships of 10
		// gives 10, 10 and 5. A negative value becomes 0, and any amount beyond the total maximum
		// is not stored.
		float manpower = Math.Max(0f, value);
		foreach (Ship ship in base.ShipsIncludingHero)
		{
			float shipManpower = Math.Min(manpower, ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower));
			ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, shipManpower);
			manpower -= shipManpower;
		}
		this.Refresh(false);
	}

	public float GetMaximumLocalManpower()
	{
		float maximum = 0f;
		foreach (Ship ship in base.ShipsIncludingHero)
		{
			maximum += ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
		}
		return maximum;
	}

	public float GetMaximumLifeforcePerTurn()
	{
		return this.GetPropertyValue(SimulationProperties.Fleet.NetLifeforce);
	}

	public bool CanCollectResources()
	{
		// Collection needs a fleet that is alive, in orbit and has positive net lifeforce.
		return !this.IsDestroyed && this.Position.IsInOrbit && this.GetMaximumLifeforcePerTurn() > 0f;
	}

	public IEnumerable<StaticString> GetCollectibleResources()
	{
		// Yields NetLifeforce only when collection is possible. Otherwise the sequence is empty.
		if (this.CanCollectResources())
		{
			yield return SimulationProperties.Fleet.NetLifeforce;
		}
	}

	public bool HasAChargedDestructionWeapon()
	{
		return this.AnyShipHasTag(Fleet.DestructionWeaponTag);
	}

	public bool CanDestroyPlanets()
	{
		// Needs both a juggernaut and a ship tagged with a destruction weapon.
		return this.HasJuggernaut && this.HasAChargedDestructionWeapon();
	}

	public void NotifyEnemyFleetDestroyed(float commandPoints)
	{
		// Records a kill only while the fleet is invisible and its start turn is known. The key is
		// the number of turns it had been invisible.
		if (this.IsInvisible && this.invisibleSinceTurn >= 0)
		{
			this.commandPointsDestroyedWhileInvisible.Add(new KeyValuePair<int, float>(Fleet.GetCurrentTurn() - this.invisibleSinceTurn, commandPoints));
		}
	}

	/// <summary>
	/// The command points of the enemy fleets this fleet destroyed after staying invisible for at
	/// least the given number of turns.
	/// </summary>
	public int GetNumberOfFleetDestroyedWhileInvisible(int numberOfTurnInvisible)
	{
		// Sums the kills whose key reaches the threshold and truncates the total. For example,
		// entries (1, 4.5) and (3, 6.0) with threshold 2 give 6.
		float total = 0f;
		for (int index = 0; index < this.commandPointsDestroyedWhileInvisible.Count; index++)
		{
			if (this.commandPointsDestroyedWhileInvisible[index].Key >= numberOfTurnInvisible)
			{
				total += this.commandPointsDestroyedWhileInvisible[index].Value;
			}
		}
		return (int)total;
	}

	/// <summary>
	/// Also notes the turn the fleet became invisible (or forgets it once visible again).
	/// </summary>
	public override void Refresh(bool silent = false)
	{
		// The base refresh runs first, so IsInvisible reads the updated property.
		base.Refresh(silent);
		if (!this.IsInvisible)
		{
			this.invisibleSinceTurn = -1;
		}
		else if (this.invisibleSinceTurn < 0)
		{
			this.invisibleSinceTurn = Fleet.GetCurrentTurn();
		}
	}

	public bool CanHeroBeAssignedTo(Hero hero, out FailureInfo failureInfo)
	{
		failureInfo = null;
		if (hero == null || this.IsDestroyed || this.IsReadOnly || this.IsAutomated)
		{
			failureInfo = new FailureInfo(new StaticString("FleetCannotReceiveHero"));
			return false;
		}
		// A hero can join a fleet that has no hero, that already has this hero, or whose current
		// hero can be released.
		return this.AssignedHero == null || this.AssignedHero == hero || this.CanBeUnassignedFrom(out failureInfo);
	}

	public bool CanBeUnassignedFrom(out FailureInfo failureInfo)
	{
		failureInfo = null;
		if (this.IsReadOnly)
		{
			failureInfo = new FailureInfo(new StaticString("FleetIsLocked"));
			return false;
		}
		return true;
	}

	/// <summary>
	/// Orders fleets before an automatic merge in battle: the one with more ships comes first.
	/// </summary>
	public int CompareForAutoMergeInBattleTo(Fleet other)
	{
		// A null fleet sorts after this one.
		if (other == null)
		{
			return -1;
		}
		// Comparing the other fleet's count to this one's puts more ships first. For example, this
		// fleet with 5 ships against 3 gives -1. Ties fall back to ascending GUID order.
		int result = other.ShipsCount.CompareTo(this.ShipsCount);
		return (result != 0) ? result : this.GUID.CompareTo(other.GUID);
	}

	public PathfindingData GeneratePathfindingData()
	{
		return new PathfindingData(this.CurrentMovementPoints, this.GetPropertyValue(SimulationProperties.Fleet.MaximumMovement), this.GetPropertyValue(SimulationProperties.Fleet.WarpSpeed), this.GetPropertyValue(SimulationProperties.Fleet.FreeMovementSpeed), this.GetPropertyValue(SimulationProperties.Fleet.WormholeSpeed), this.GetPropertyValue(SimulationProperties.Fleet.PortalMaximumCost), 0f, this.EmpireIndex, NodePosition.Invalid, NodePosition.Invalid);
	}

	public PathfindingFlags GetPathfindingFlags()
	{
		// Portals are excluded from the path when the fleet's empire can't use them.
		PathfindingFlags flags = (PathfindingFlags)0;
		if (base.Empire != null && base.Empire.CannotUsePortals)
		{
			flags |= PathfindingFlags.NoPortals;
		}
		return flags;
	}

	/// <summary>
	/// The empires whose closed borders this fleet crosses anyway: its own (the borders opened to its
	/// empire, by a relation's OpenBorders ability as at war, are the pathfinding's to check).
	/// </summary>
	public long GetPathfindingIgnoredClosedBordersBits()
	{
		// Returns 0 without an empire, so no borders are ignored.
		return (base.Empire != null) ? base.Empire.Bits : 0L;
	}

	private bool HasDescriptor(StaticString descriptorName)
	{
		return this.SimulationObject != null && this.GetTags().Contains(descriptorName);
	}

	private bool AnyShipHasTag(StaticString tag)
	{
		foreach (Ship ship in base.ShipsIncludingHero)
		{
			if (ship.GetTags().Contains(tag))
			{
				return true;
			}
		}
		return false;
	}

	private static int GetCurrentTurn()
	{
		Game game = Game.GetGame();
		// Returns turn 0 when no game exists.
		return (game != null) ? game.Turn : 0;
	}

	private static int GetEmpiresCount()
	{
		IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
		Game game = (gameService != null) ? (gameService.Game as Game) : null;
		// Returns 0 empires when no game service or game exists.
		return (game != null) ? game.EmpiresCount : 0;
	}
}
