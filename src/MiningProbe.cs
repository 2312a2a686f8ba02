/*
 * Mirrors one planet's resource properties into a simulation object of its own, so that the owning
 * empire's totals count them, and tracks how many turns the probe has left. The constructor builds
 * the probe's simulation from the "ClassMiningProbe" descriptor and two multipliers. It also
 * writes the depletion rate onto the planet and copies the planet values once. Load resolves the
 * planet again from its saved GUID, registers the probe on the planet, subscribes to planet and
 * star system refreshes, and sets visibility. After that, each refresh or EndTurn copies the
 * values again. When the planet becomes colonized, the probe is destroyed through the owner's
 * treasury. Dispose then undoes what Load and the constructor attached.
 */
#region Using Clauses
using System;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

using UnityEngine;
#endregion

public class MiningProbe : SimulationObjectWrapper, IGalaxyEntityMappingOverride, IEntityActionInitiator, IVisibleEntity, IGameEntity, IGameEntityWithGalaxyPosition
{
	/// <summary>
	/// RefreshPlanetValues reads each name here from the planet and sets it as a base value of the
	/// same name on this probe, so adding an entry mirrors one more planet value.
	/// </summary>
	public static readonly StaticString[] Properties = new StaticString[]
	{
		new StaticString("Strategic1"),
		new StaticString("Strategic2"),
		new StaticString("Strategic3"),
		new StaticString("Strategic4"),
		new StaticString("Strategic5"),
		new StaticString("Strategic6"),
		new StaticString("Luxury1"),
		new StaticString("Luxury2"),
		new StaticString("Luxury3"),
		new StaticString("Luxury4"),
		new StaticString("Luxury5"),
		new StaticString("Luxury6"),
		new StaticString("Luxury7"),
		new StaticString("Luxury8"),
		new StaticString("Luxury9"),
		new StaticString("Luxury10"),
		new StaticString("Luxury11"),
		new StaticString("Luxury12"),
		new StaticString("Luxury13"),
		new StaticString("Luxury14"),
		new StaticString("Luxury15"),
		new StaticString("Luxury16"),
		new StaticString("Luxury17"),
		new StaticString("Luxury18"),
		new StaticString("Luxury19"),
		new StaticString("Luxury20"),
		new StaticString("Luxury21"),
		new StaticString("Luxury22"),
		new StaticString("Luxury23"),
		new StaticString("Luxury24"),
		new StaticString("PlanetRawFood"),
		new StaticString("PlanetRawIndustry"),
		new StaticString("PlanetRawDust"),
		new StaticString("PlanetRawScience"),
	};

	/// <summary>
	/// Used both as the descriptor key in BuildSimulationObject and as the mapping name that
	/// TryResolve returns.
	/// </summary>
	private static readonly StaticString SimulationClass = "ClassMiningProbe";

	/// <summary>
	/// The constructor assigns this field directly, so no RemainingLifetimeChanged event fires when
	/// the probe is created.
	/// </summary>
	private int remainingLifetime;
	/// <summary>
	/// Only this GUID is saved, not the Planet reference; Load turns it back into a Planet after a
	/// game is loaded.
	/// </summary>
	private GameEntityGUID planetGUID;

	public MiningProbe(GameEntityGUID guid, Empire empire, Planet planet, int lifetime, float depositValueMultiplier, float planetStatsMultiplier, float depletionPerTurn)
		: base(string.Format("MiningProbe#{0}", guid))
	{
		this.Empire = empire;
		this.GUID = guid;
		this.Planet = planet;
		this.planetGUID = planet.GUID;

		Game game = Game.GetGame();
		Game.AssertNotNull(game);

		int empiresCount = game.EmpiresCount;
		// One visibility slot per empire, sized from the empire count at creation time.
		this.Visibility = new EntityVisibility(empiresCount);
		this.remainingLifetime = lifetime;

		// The descriptor and multipliers are set before the planet values are copied onto the
		// probe.
		this.BuildSimulationObject(depositValueMultiplier, planetStatsMultiplier);

		// The depletion rate lives on the planet, not on the probe; Dispose sets it back to 0.
		this.Planet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPerTurnFromMiningProbe, depletionPerTurn);
		this.Planet.Refresh(silent: false);

		// Passing true also refreshes the owning empire, so its totals include the probe straight
		// away.
		this.RefreshPlanetValues(true);
	}

	protected MiningProbe()
	{
	}

	public event Action RemainingLifetimeChanged;

	public Empire Empire { get; private set; }

	public int EmpireIndex
	{
		get
		{
			// Gives -1 once Dispose has cleared Empire; TryResolve registers this value as
			// "EmpireIndex".
			if (this.Empire == null)
				return -1;
			return this.Empire.Index;
		}
	}

	public GameEntityGUID GUID { get; private set; }

	public GalaxyPosition GalaxyPosition { get; set; }

	public EntityVisibility Visibility { get; set; }

	public bool VisibilityActive
	{
		// Always active, but with a vision radius of 0 and anti-vision of 0, so the probe adds no
		// sight of its own.
		get { return true; }
	}

	public bool VisibilityDirty { get; set; }

	public float VisibilityRadius
	{
		get { return 0f; }
	}

	public float AntiVisionStrength
	{
		get { return 0f; }
	}

	public int RemainingLifetime
	{
		get { return remainingLifetime; }
		// Raises RemainingLifetimeChanged on every assignment, even when the value does not
		// change. Loading a save also sets the value through here.
		set
		{
			remainingLifetime = value;
			if (RemainingLifetimeChanged != null)
			{
				RemainingLifetimeChanged();
			}
		}
	}

	public Planet Planet { get; private set; }

	public void Load(Empire empire)
	{
		this.Empire = empire;

		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);

		Planet planet;
		if (!gameEntityRepositoryService.TryGetValue(planetGUID, out planet))
		{
			// If the lookup fails, Planet is not replaced, no subscriptions are made, and only the
			// visibility setup below runs.
			Game.LogError("Could not retrieve entity #{0}", planetGUID);
		}
		else
		{
			this.Planet = planet;
			this.Planet.Refreshed += new PropertiesRefreshedEventHandler(Planet_Refreshed);
			this.Planet.StarSystemNode.Refreshed += new PropertiesRefreshedEventHandler(StarSystemNode_Refreshed);
			this.Planet.OnColonizedPlanetChanged += new EventHandler<ColonizedPlanetChangedArgs>(Planet_OnColonizedPlanetChanged);

			// A back-link from the planet; Dispose clears it by passing null.
			this.Planet.SetMiningProbe(this);

			// Copied once from the star system node; the position is not tracked after this.
			this.GalaxyPosition = this.Planet.StarSystemNode.GalaxyPosition;
		}

		this.Visibility.Load(this);
		// The hard cast throws InvalidCastException if the owning empire is not a MajorEmpire.
		this.Visibility.SetLayer((MajorEmpire)this.Empire, EntityVisibility.Layer.Exposed, false, false);
	}

	public void EndTurn()
	{
		// Passes false, so the values are copied without refreshing the empire.
		this.RefreshPlanetValues(false);
	}

	public bool TryResolve(out string mappingName)
	{
		mappingName = SimulationClass;
		return true;
	}

	public bool TryResolve(out InterpreterContext context)
	{
		context = new InterpreterContext();
		context.Register("GUID", this.GUID);
		context.Register("EmpireIndex", this.EmpireIndex);
		return true;
	}

	public Empire GetEmpire()
	{
		return this.Empire;
	}

	public override string ToString()
	{
		return "MiningProbe#" + this.GUID;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.planetGUID = serializer.SerializeAttribute<GameEntityGUID>("PlanetGUID", this.planetGUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.GalaxyPosition = serializer.SerializeElement<GalaxyPosition>("GalaxyPosition", this.GalaxyPosition);
		this.RemainingLifetime = serializer.SerializeElement<int>("RemainingLifetime", this.RemainingLifetime);
		this.Visibility = serializer.SerializeElement<EntityVisibility>("Visibility", this.Visibility);
	}

	protected override void Dispose(bool disposing)
	{
		// Undoes the work of Load and the constructor. It clears the back-link, drops the three
		// subscriptions, and zeroes the depletion on the planet and on any colonized planet,
		// refreshing each one non-silently. After this, EmpireIndex returns -1.
		if (this.Planet != null)
		{
			this.Planet.SetMiningProbe(null);
			this.Planet.OnColonizedPlanetChanged -= Planet_OnColonizedPlanetChanged;
			this.Planet.Refreshed -= Planet_Refreshed;
			this.Planet.StarSystemNode.Refreshed -= StarSystemNode_Refreshed;
			this.Planet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPerTurnFromMiningProbe, 0f);
			this.Planet.Refresh(silent: false);
			if (this.Planet.ColonizedPlanet != null)
			{
				this.Planet.ColonizedPlanet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPerTurnFromMiningProbe, 0f);
				this.Planet.ColonizedPlanet.Refresh(silent: false);
			}
			this.Planet = null;
		}
		this.Visibility.Release();
		this.Empire = null;
		base.Dispose(disposing);
	}

	private void BuildSimulationObject(float depositValueMultiplier, float planetStatsMultiplier)
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor = null;
		if (database.TryGetValue(SimulationClass, out descriptor))
		{
			this.SimulationObject.AddDescriptor(descriptor);
		}
		else
		{
			// A missing descriptor is only logged; the multipliers are still set and the object is
			// still refreshed.
			Diagnostics.LogError("The descriptor '{0}' cannot be found in the database", SimulationClass);
		}

		this.SetPropertyBaseValue(SimulationProperties.MiningProbe.DepositValueMultiplier, depositValueMultiplier);
		this.SetPropertyBaseValue(SimulationProperties.MiningProbe.PlanetStatsMultiplier, planetStatsMultiplier);
		this.Refresh(true);
	}

	private void RefreshPlanetValues(bool refresh = true)
	{
		// Asserts that Planet is set, so this cannot run after Dispose or after a failed lookup in
		// Load.
		Game.AssertNotNull(this.Planet);
		for (int p = 0; p < Properties.Length; p++)
		{
			StaticString propertyName = Properties[p];
			float val = this.Planet.GetPropertyValue(propertyName);
			this.SetPropertyBaseValue(propertyName, val);
		}

		if (refresh)
			this.Empire.Refresh(false);
	}

	private void Planet_Refreshed(object sender)
	{
		this.RefreshPlanetValues(true);
	}

	private void StarSystemNode_Refreshed(object sender)
	{
		this.RefreshPlanetValues(true);
	}

	private void Planet_OnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
	{
		// A change to no colony is ignored; only a new colonized planet destroys the probe.
		if (e.NewColonizedPlanet == null)
			return;
		DepartmentOfTheTreasury departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		departmentOfTheTreasury.DestroyMiningProbe(this);
	}
}
