/*
 * Models a game empire on top of the framework empire: its faction, display colour, index-based
 * bit masks, player controllers and the abilities granted by its simulation tags. Most ability
 * flags are tag lookups through HasTag, which answers false while the simulation object is null; a
 * few are property values or negated tags. SwitchFaction looks the new faction up in the database,
 * then notifies the OnFactionChanged listeners and the event service. Vision sharing is a bit mask
 * indexed by empire index, and OnEmpireEliminated clears the bit of an empire that leaves.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// The game's empire: a faction, a colour, its player controllers and the departments (agencies)
/// that run it. What the faction can do (motherships, honor, portals, ...) comes from the tags its
/// descriptors give the empire's simulation object.
/// </summary>
public class Empire : Cyrotor.Unity.Game.Empire, IEntityActionInitiator, ICostResolutionContext
{
	public static readonly StaticString SimulationObjectClass = new StaticString("ClassEmpire");

	/// <summary>
	/// Unlike the other ability tags, this one is an affinity name rather than an Empire-prefixed
	/// name; HasMotherships checks for it.
	/// </summary>
	public static readonly StaticString HasMothershipsTag = new StaticString("AffinityVampirilis");

	public static readonly StaticString CanUseHonorTag = new StaticString("EmpireCanUseHonor");

	public static readonly StaticString CanRootSystemsTag = new StaticString("EmpireCanRootSystems");

	public static readonly StaticString HasGhostSystemsTag = new StaticString("EmpireHasGhostSystems");

	public static readonly StaticString HasHiddenHomeSystemTag = new StaticString("EmpireHasHiddenHomeSystem");

	public static readonly StaticString HasGeneHunterTag = new StaticString("EmpireHasGeneHunter");

	public static readonly StaticString HasHisshosFestivalsTag = new StaticString("EmpireHasHisshosFestivals");

	public static readonly StaticString HasPopulationDiversityEffectTag = new StaticString("EmpireHasPopulationDiversityEffect");

	public static readonly StaticString HasSuperColonizerTag = new StaticString("EmpireHasSuperColonizer");

	public static readonly StaticString HasWormholeTechnologyTag = new StaticString("EmpireHasWormholeTechnology");

	public static readonly StaticString CanUsePortalsTag = new StaticString("EmpireCanUsePortals");

	public static readonly StaticString CannotUsePortalsTag = new StaticString("EmpireCannotUsePortals");

	public static readonly StaticString CannotHaveTradingCompaniesTag = new StaticString("EmpireCannotHaveTradingCompanies");

	public static readonly StaticString HasAccessToMarketplaceTag = new StaticString("EmpireHasAccessToMarketplace");

	public static readonly StaticString NoHomeSystemTag = new StaticString("EmpireHasNoHomeSystem");

	public static readonly StaticString IgnoresTradingRouteBlockadeTag = new StaticString("EmpireIgnoresTradingRouteBlockade");

	public static readonly StaticString IgnoresColdWarTradingRouteBlockadeTag = new StaticString("EmpireIgnoresColdWarTradingRouteBlockade");

	public static readonly StaticString IsPirateHaterTag = new StaticString("EmpireIsPirateHater");

	public static readonly StaticString KillForeignPopulationOnInvadeTag = new StaticString("EmpireKillForeignPopulationOnInvade");

	public static readonly StaticString CannotBuyoutTag = new StaticString("EmpireCannotBuyout");

	public static readonly StaticString CanBuyoutWithEmpirePointTag = new StaticString("EmpireCanBuyoutWithEmpirePoint");

	public static readonly StaticString SeesEnemyPathfindingTag = new StaticString("EmpireSeesEnemyPathfinding");

	/// <summary>
	/// There are eight fixed colours, and the constructor picks one by colour index.
	/// </summary>
	private static readonly Color[] Palette = new Color[]
	{
		new Color(0.85f, 0.2f, 0.2f, 1f),
		new Color(0.2f, 0.45f, 0.9f, 1f),
		new Color(0.25f, 0.75f, 0.3f, 1f),
		new Color(0.95f, 0.8f, 0.2f, 1f),
		new Color(0.65f, 0.3f, 0.85f, 1f),
		new Color(0.95f, 0.55f, 0.15f, 1f),
		new Color(0.2f, 0.8f, 0.8f, 1f),
		new Color(0.9f, 0.45f, 0.7f, 1f)
	};

	private Color color;

	private long visionSharingBits;

	public Empire(GameEntityGUID guid, StaticString name, Faction faction, int colorIndex)
		: base(guid, name)
	{
		this.PlayerControllers = new Empire.PlayerControllerSet();
		this.ColorIndex = colorIndex;
		// Math.Abs followed by the modulo keeps the index inside the palette. For example, index
		// 10 gives 10 % 8 = 2, the third colour, and index -3 gives 3.
		this.color = Empire.Palette[Math.Abs(colorIndex) % Empire.Palette.Length];
		this.Faction = faction;
		// This is kept apart from Faction, which SwitchFaction may later replace, so the starting
		// faction's name stays known. It is empty when no faction is given.
		this.InitialFactionName = (faction != null) ? faction.Name : StaticString.Empty;
	}

	/// <summary>
	/// Only the controller set is made here, so PlayerControllers is still not null. The faction,
	/// colour index and colour keep their default values.
	/// </summary>
	protected Empire()
		: base(GameEntityGUID.Zero, StaticString.Empty)
	{
		this.PlayerControllers = new Empire.PlayerControllerSet();
	}

	public event Action OnFactionChanged;

	public Empire.PlayerControllerSet PlayerControllers { get; private set; }

	public int ColorIndex { get; private set; }

	public virtual Faction Faction { get; protected set; }

	public StaticString InitialFactionName { get; private set; }

	public virtual Color Color
	{
		get
		{
			return this.color;
		}
		protected set
		{
			this.color = value;
		}
	}

	/// <summary>
	/// This reads the stored colour directly, so an override of Color does not change DefaultColor.
	/// </summary>
	public virtual Color DefaultColor
	{
		get
		{
			return this.color;
		}
	}

	public virtual string LocalizedName
	{
		get
		{
			return this.Name;
		}
	}

	public int EmpireIndex
	{
		get
		{
			return base.Index;
		}
	}

	/// <summary>
	/// One bit per empire, at the empire's index.
	/// </summary>
	public long Bits
	{
		// An empire with a negative index has no bit, so this returns 0. Index 3 gives 1L << 3 =
		// 8.
		get
		{
			return (base.Index < 0) ? 0L : (1L << base.Index);
		}
	}

	/// <summary>
	/// The empires this empire sees through (its own bit always included).
	/// </summary>
	public long VisionSharingBits
	{
		get
		{
			// The empire's own bit is ORed in on read and never stored. A set value without it, or
			// the clearing in OnEmpireEliminated, therefore cannot remove the empire's own sight.
			// For example, a stored 0b0100 on an empire of index 0 reads as 0b0101.
			return this.visionSharingBits | this.Bits;
		}
		set
		{
			this.visionSharingBits = value;
		}
	}

	public bool HasBeenEliminated { get; set; }

	public bool MarkedForElimination { get; set; }

	public bool Destroyed
	{
		get
		{
			// Only elimination counts as destroyed; MarkedForElimination alone does not.
			return this.HasBeenEliminated;
		}
	}

	public string ShortAffinityMapping
	{
		get
		{
			if (this.Faction == null || this.Faction.AffinityMapping == null)
			{
				return string.Empty;
			}
			// The prefix is removed when present, so AffinityMappingFoo gives Foo, and a name
			// without it is returned whole. The comparison is ordinal, so the prefix's case must
			// match exactly.
			string mapping = this.Faction.AffinityMapping.Name;
			const string Prefix = "AffinityMapping";
			return mapping.StartsWith(Prefix, StringComparison.Ordinal) ? mapping.Substring(Prefix.Length) : mapping;
		}
	}

	/// <summary>
	/// The ship skin the empire's faction uses, when a downloadable content registered one for it.
	/// </summary>
	public string FactionShipsCustomSkin { get; set; }

	public float BaseWarpSpeed
	{
		get
		{
			// These speed, cost and radius values come from the simulation object's properties and
			// are not stored on the empire.
			return this.GetPropertyValue(SimulationProperties.Empire.BaseWarpSpeed);
		}
	}

	public float BaseFreeMovementSpeed
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.BaseFreeMovementSpeed);
		}
	}

	public float BaseWormholeSpeed
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.BaseWormholeSpeed);
		}
	}

	public float BasePortalMaximumCost
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.BasePortalMaximumCost);
		}
	}

	public float RootingIsolatedRadius
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Empire.RootingIsolatedRadius);
		}
	}

	public bool HasMotherships
	{
		get
		{
			return this.HasTag(Empire.HasMothershipsTag);
		}
	}

	public bool CanUseHonor
	{
		get
		{
			return this.HasTag(Empire.CanUseHonorTag);
		}
	}

	public bool CanRootSystems
	{
		get
		{
			return this.HasTag(Empire.CanRootSystemsTag);
		}
	}

	/// <summary>
	/// True when the empire's ships keep their enemies from retreating from a battle.
	/// </summary>
	public bool PreventsEnemyRetreat
	{
		get
		{
			// A property value of 1 or more counts as true, so a fractional value such as 0.5
			// reads as false.
			return this.GetPropertyValue(SimulationProperties.Empire.PreventsEnemyRetreat) >= 1f;
		}
	}

	public bool HasGhostSystems
	{
		get
		{
			return this.HasTag(Empire.HasGhostSystemsTag);
		}
	}

	public bool HasHiddenHomeSystem
	{
		get
		{
			return this.HasTag(Empire.HasHiddenHomeSystemTag);
		}
	}

	public bool HasGeneHunter
	{
		get
		{
			return this.HasTag(Empire.HasGeneHunterTag);
		}
	}

	public bool HasHisshosFestivals
	{
		get
		{
			return this.HasTag(Empire.HasHisshosFestivalsTag);
		}
	}

	public bool HasPopulationDiversityEffect
	{
		get
		{
			return this.HasTag(Empire.HasPopulationDiversityEffectTag);
		}
	}

	public bool HasSuperColonizer
	{
		get
		{
			return this.HasTag(Empire.HasSuperColonizerTag);
		}
	}

	public bool HasWormholeTechnology
	{
		get
		{
			return this.HasTag(Empire.HasWormholeTechnologyTag);
		}
	}

	public bool CanUsePortals
	{
		get
		{
			// CannotUsePortals overrides the grant: an empire with both tags cannot use portals.
			return this.HasTag(Empire.CanUsePortalsTag) && !this.CannotUsePortals;
		}
	}

	public bool CannotUsePortals
	{
		get
		{
			return this.HasTag(Empire.CannotUsePortalsTag);
		}
	}

	public bool CanHaveTradingCompanies
	{
		get
		{
			// This flag, HasHomeSystem and CanBuyout are negated tags. They read true whenever the
			// tag is absent, including while the simulation object is null, because HasTag then
			// returns false.
			return !this.HasTag(Empire.CannotHaveTradingCompaniesTag);
		}
	}

	public bool HasAccessToMarketplace
	{
		get
		{
			return this.HasTag(Empire.HasAccessToMarketplaceTag);
		}
	}

	public bool HasHomeSystem
	{
		get
		{
			return !this.HasTag(Empire.NoHomeSystemTag);
		}
	}

	public bool IgnoresTradingRouteBlockade
	{
		get
		{
			return this.HasTag(Empire.IgnoresTradingRouteBlockadeTag);
		}
	}

	public bool IgnoresColdWarTradingRouteBlockade
	{
		get
		{
			return this.HasTag(Empire.IgnoresColdWarTradingRouteBlockadeTag);
		}
	}

	public bool IsPirateHater
	{
		get
		{
			return this.HasTag(Empire.IsPirateHaterTag);
		}
	}

	public bool KillForeignPopulationOnInvade
	{
		get
		{
			return this.HasTag(Empire.KillForeignPopulationOnInvadeTag);
		}
	}

	public bool CanBuyout
	{
		get
		{
			return !this.HasTag(Empire.CannotBuyoutTag);
		}
	}

	public bool CanBuyoutWithEmpirePoint
	{
		get
		{
			return this.HasTag(Empire.CanBuyoutWithEmpirePointTag);
		}
	}

	public bool SeesEnemyPathfinding
	{
		get
		{
			return this.HasTag(Empire.SeesEnemyPathfindingTag);
		}
	}

	/// <summary>
	/// As its own cost resolution context, the empire supplies itself, its own simulation object as
	/// the stock location object, and itself as the stock location.
	/// </summary>
	Empire ICostResolutionContext.Empire
	{
		get
		{
			return this;
		}
	}

	public Cyrotor.Unity.Simulation.SimulationObject StockLocationSimulationObject
	{
		get
		{
			return this.SimulationObject;
		}
	}

	public IGameEntity StockLocation
	{
		get
		{
			return this;
		}
	}

	public Empire GetEmpire()
	{
		return this;
	}

	public Senate GetSenat()
	{
		// Returns null, instead of throwing, when the empire has no domestic affairs department.
		DepartmentOfDomesticAffairs agency = base.GetAgency<DepartmentOfDomesticAffairs>();
		return (agency != null) ? agency.Senate : null;
	}

	/// <summary>
	/// Replaces the faction by the one of the name given (a faction switch) and tells the listeners.
	/// </summary>
	public void SwitchFaction(StaticString factionName, bool isNarrative)
	{
		IDatabase<Faction> database = Databases.GetDatabase<Faction>(false);
		Faction faction;
		// Nothing happens for a missing database, an unknown name or the faction already in place.
		// Listeners and the event are therefore told only of an actual change.
		if (database == null || !database.TryGetValue(factionName, out faction) || faction == this.Faction)
		{
			return;
		}
		this.Faction = faction;
		// This is set before the listeners run, so they can read whether this switch is narrative.
		this.IsFactionSwitchNarrative = isNarrative;
		if (this.OnFactionChanged != null)
		{
			// Local listeners run before the event service is notified.
			this.OnFactionChanged();
		}
		Cyrotor.Unity.Event.IEventService eventService = Services.GetService<Cyrotor.Unity.Event.IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventFactionSwitched(this));
		}
	}

	public bool IsFactionSwitchNarrative { get; private set; }

	/// <summary>
	/// Tells this empire that another one left the game; an eliminated empire stops sharing vision.
	/// </summary>
	public virtual void OnEmpireEliminated(Empire empire, bool authoritative)
	{
		if (empire == null || empire == this)
		{
			return;
		}
		// Only the leaving empire's bit is removed from the stored mask. For example, a stored
		// 0b0110 minus an empire of index 1 (bit 0b0010) leaves 0b0100.
		this.visionSharingBits &= ~empire.Bits;
	}

	public virtual void OnFactionTraitCommandsExecuted()
	{
	}

	public virtual void UpdateGameModifiers(Game game)
	{
	}

	private bool HasTag(StaticString tag)
	{
		// Returns false while there is no simulation object, so GetTags is called only once that
		// object exists.
		return this.SimulationObject != null && this.GetTags().Contains(tag);
	}

	/// <summary>
	/// The server and client controllers that post and execute this empire's orders.
	/// </summary>
	public class PlayerControllerSet
	{
		public PlayerController Server { get; set; }

		public PlayerController Client { get; set; }
	}
}
