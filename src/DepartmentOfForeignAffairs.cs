/*
 * Keeps one relation toward each other empire, keyed by that empire's index and created on first
 * request, with a starting state chosen from the kinds of the two empires. Changing a relation's
 * state applies the add and remove entries the new state lists, and raises events. The Can* checks
 * turn those abilities into yes or no answers, adding a failure flag when the answer is no. A
 * minor empire's relation points and their last change are kept per major empire, next to a
 * simulation object per major. Pressure values sit in per-empire simulation objects hung under
 * DiplomacySimulationObject.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The empire's diplomacy: one relation per other empire (its state and the abilities it grants),
/// the relation points with minor empires, faction pacts and the lasting effects of contextual
/// exchanges.
/// </summary>
public partial class DepartmentOfForeignAffairs : Agency, IForeignAffairsManagement
{
	public static readonly string[] TermPrerequisiteCheckTags = new string[] { "Prerequisite", "Discard" };

	/// <summary>
	/// Main store of relations, keyed by the other empire's Index; the list below holds the same
	/// objects for enumeration. GetDiplomaticRelation adds to both, and reading a save rebuilds the
	/// list from this dictionary, so the two must never be changed apart.
	/// </summary>
	private readonly Dictionary<int, DiplomaticRelation> diplomaticRelationsByEmpireIndex = new Dictionary<int, DiplomaticRelation>();

	private readonly List<DiplomaticRelation> diplomaticRelations = new List<DiplomaticRelation>();

	/// <summary>
	/// Per-empire simulation objects keyed by empire index. GetDiplomaticEmpireSimulationObject
	/// creates them on demand and attaches them as children of DiplomacySimulationObject. They hold
	/// the pressure value.
	/// </summary>
	private readonly Dictionary<int, SimulationObjectWrapper> diplomaticEmpireSimulationObjects = new Dictionary<int, SimulationObjectWrapper>();

	/// <summary>
	/// Relation points toward each major empire, keyed by its index; a missing key reads as 0. This
	/// dictionary is saved by SerializeElements.
	/// </summary>
	private readonly Dictionary<int, float> minorRelationPoints = new Dictionary<int, float>();

	/// <summary>
	/// Last change of each major's points, written by SetMinorRelationPoint. It is not serialized,
	/// so after a load every trend reads 0 until the points are set again.
	/// </summary>
	private readonly Dictionary<int, float> minorRelationTrends = new Dictionary<int, float>();

	/// <summary>
	/// Descriptor names looked up in the SimulationDescriptor database when the matching wrappers
	/// are first created.
	/// </summary>
	private static readonly StaticString ClassMinorRelation = "ClassMinorRelation";

	private static readonly StaticString ClassDiplomaticEmpire = "ClassDiplomaticEmpire";

	/// <summary>
	/// Per-major wrappers for the minor relation simulation. Unlike the diplomatic empire objects
	/// above, they are not attached to DiplomacySimulationObject.
	/// </summary>
	private readonly Dictionary<int, SimulationObjectWrapper> minorRelationSimulationWrappers = new Dictionary<int, SimulationObjectWrapper>();

	/// <summary>
	/// Counted down and removed by UpdateActiveContextualEffects.
	/// </summary>
	private readonly List<ActiveContextualDiplomacyEffect> activeContextualDiplomacyEffects = new List<ActiveContextualDiplomacyEffect>();

	/// <summary>
	/// AddFactionPact keeps this free of duplicates as judged by Contains.
	/// </summary>
	private readonly List<DiplomaticFactionPactEffect> diplomaticFactionPacts = new List<DiplomaticFactionPactEffect>();

	/// <summary>
	/// Filled by ApplyDiplomaticPressureEffect, with null effects skipped.
	/// </summary>
	private readonly List<object> diplomaticPressureEffects = new List<object>();

	public DepartmentOfForeignAffairs(Empire empire)
		: base(empire)
	{
		// Parent of the per-empire simulation objects created by
		// GetDiplomaticEmpireSimulationObject.
		this.DiplomacySimulationObject = new SimulationObjectWrapper("Diplomacy#" + empire.Name);
	}

	public enum LuxuryState
	{
		Unknown = 0,
		Discovered = 1,
		Active = 2
	}

	/// <summary>
	/// Raised by SetDiplomaticRelationState only when the state really changes and emitEvent is
	/// true.
	/// </summary>
	public event EventHandler<DiplomaticRelationStateChangeEventArgs> DiplomaticRelationStateChange;

	/// <summary>
	/// Raised only when an ability is really added (AddAbility returns true) or really removed
	/// (RemoveAbility returns one). The abilities a new relation starts with never raise it.
	/// </summary>
	public event EventHandler<DiplomaticAbilityChangeEventArgs> OnDiplomaticAbilityChanged;

	public event CollectionChangeEventHandler ActiveContextualEffectsCollectionChange;

	public event CollectionChangeEventHandler FactionPactCollectionChanged;

	public event EventHandler OnPressureReset;

	public SimulationObjectWrapper DiplomacySimulationObject { get; private set; }

	public ReadOnlyCollection<DiplomaticRelation> DiplomaticRelations
	{
		get
		{
			return this.diplomaticRelations.AsReadOnly();
		}
	}

	public ReadOnlyCollection<ActiveContextualDiplomacyEffect> ActiveContextualDiplomacyEffects
	{
		get
		{
			return this.activeContextualDiplomacyEffects.AsReadOnly();
		}
	}

	public ReadOnlyCollection<DiplomaticFactionPactEffect> DiplomaticFactionPacts
	{
		get
		{
			return this.diplomaticFactionPacts.AsReadOnly();
		}
	}

	/// <summary>
	/// Cleared by OnAllianceRenounce.
	/// </summary>
	public bool IsWaitingForAllianceOrder { get; set; }

	/// <summary>
	/// True once this empire knows at least one major empire (any relation other than Unknown).
	/// </summary>
	public bool HasMetAnyMajorEmpire
	{
		get
		{
			// Only relations already created are walked, so an empire never asked for counts as
			// unmet.
			foreach (DiplomaticRelation relation in this.diplomaticRelations)
			{
				if (relation.OtherEmpire is MajorEmpire && relation.State != null && relation.State.Name != DiplomaticRelationState.Names.Major.Unknown)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Goes through GetDiplomaticRelation, so asking about an empire with no relation yet creates
	/// one in its starting state as a side effect.
	/// </summary>
	public static bool HasDiplomaticAbility(Empire empire, Empire otherEmpire, StaticString abilityName)
	{
		if (empire == null || otherEmpire == null)
		{
			return false;
		}
		DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
		if (agency == null)
		{
			return false;
		}
		DiplomaticRelation relation = agency.GetDiplomaticRelation(otherEmpire);
		return relation != null && relation.HasAbility(abilityName);
	}

	/// <summary>
	/// Reads the dictionary directly: an index with no relation yet gives false and creates
	/// nothing, unlike the Empire overload.
	/// </summary>
	public static bool HasDiplomaticAbility(Empire empire, int otherEmpireIndex, StaticString abilityName)
	{
		if (empire == null)
		{
			return false;
		}
		DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
		DiplomaticRelation relation;
		return agency != null && agency.diplomaticRelationsByEmpireIndex.TryGetValue(otherEmpireIndex, out relation) && relation.HasAbility(abilityName);
	}

	/// <summary>
	/// The definition of the faction pact the empire's faction offers, when it has one.
	/// </summary>
	public static DiplomaticFactionPactEffectDefinition GetFactionPactEffectDefinitionFromEmpire(Empire empire)
	{
		if (empire == null || empire.Faction == null)
		{
			return null;
		}
		// Keyed by the faction's name; null when the database is missing or has no entry.
		IDatabase<DiplomaticFactionPactEffectDefinition> database = Databases.GetDatabase<DiplomaticFactionPactEffectDefinition>(false);
		DiplomaticFactionPactEffectDefinition definition;
		return (database != null && database.TryGetValue(empire.Faction.Name, out definition)) ? definition : null;
	}

	/// <summary>
	/// The relation toward the other empire; it is created (Unknown) the first time it is asked for.
	/// </summary>
	public DiplomaticRelation GetDiplomaticRelation(int otherEmpireIndex)
	{
		// Asked before the empire's own game is loaded (the ancillaries load theirs first), the current game answers.
		global::Game game = this.Game ?? (Cyrotor.Unity.Game.Game.GetGame() as global::Game);
		Empire[] empires = (game != null) ? game.Empires : null;
		// An index outside the empire array, or no game at all, gives null rather than creating
		// anything.
		return (empires != null && otherEmpireIndex >= 0 && otherEmpireIndex < empires.Length) ? this.GetDiplomaticRelation(empires[otherEmpireIndex]) : null;
	}

	// The empire holds a relation with itself as well: the contextual diplomacy reads one for every pair of majors.
	public DiplomaticRelation GetDiplomaticRelation(Empire otherEmpire)
	{
		if (otherEmpire == null)
		{
			return null;
		}
		DiplomaticRelation relation;
		if (!this.diplomaticRelationsByEmpireIndex.TryGetValue(otherEmpire.Index, out relation))
		{
			// The pirates are at war with every empire from the start.
			StaticString unknown = (otherEmpire is PirateEmpire || this.empire is PirateEmpire) ? DiplomaticRelationState.Names.Minor.War : ((otherEmpire is MinorEmpire || this.empire is MinorEmpire) ? DiplomaticRelationState.Names.Minor.Unknown : DiplomaticRelationState.Names.Major.Unknown);
			// The relation class follows this empire's kind. A minor owner always builds
			// MinorDiplomaticRelation. A major toward a major builds MajorDiplomaticRelation. Any
			// other pair, such as a major toward a minor, builds the base class.
			if (this.empire is MinorEmpire)
			{
				relation = new MinorDiplomaticRelation(this.empire, otherEmpire, new DiplomaticRelationState(unknown));
			}
			else if (this.empire is MajorEmpire && otherEmpire is MajorEmpire)
			{
				relation = new MajorDiplomaticRelation(this.empire, otherEmpire, new DiplomaticRelationState(unknown));
			}
			else
			{
				relation = new DiplomaticRelation(this.empire, otherEmpire, new DiplomaticRelationState(unknown));
			}
			// Both stores are filled before any ability is added, keeping the dictionary and the
			// list in step.
			this.diplomaticRelationsByEmpireIndex.Add(otherEmpire.Index, relation);
			this.diplomaticRelations.Add(relation);
			// The relation starts with the abilities its first state gives (a minor lets majors through its borders).
			IDatabase<DiplomaticRelationState> states = Databases.GetDatabase<DiplomaticRelationState>(false);
			DiplomaticRelationState state;
			// The bare state built above is swapped for the database state only when that state
			// exists and lists ability changes. Its Add entries are stored through AddAbility
			// directly, stamped with turn 0 and without OnDiplomaticAbilityChanged. Its Remove
			// entries are ignored here.
			if (states != null && states.TryGetValue(unknown, out state) && state.DiplomaticAbilityChanges != null)
			{
				relation.State = state;
				foreach (DiplomaticAbilityChange change in state.DiplomaticAbilityChanges)
				{
					DiplomaticAbilityDefinition definition = DepartmentOfForeignAffairs.GetDiplomaticAbilityDefinition(change.DiplomaticAbilityReference);
					if (change.Operation == DiplomaticAbilityChange.AbilityOperation.Add && definition != null)
					{
						relation.AddAbility(new DiplomaticAbility(definition, 0));
					}
				}
			}
		}
		return relation;
	}

	/// <summary>
	/// Returns early when the relation already has the named state, so nothing is reapplied or
	/// raised twice. An unknown name gets a bare state with no ability changes. Abilities are taken
	/// away only by the new state's Remove entries, not because the old state ended.
	/// </summary>
	public void SetDiplomaticRelationState(Empire otherEmpire, StaticString newStateName, bool emitEvent, Empire instigator = null)
	{
		DiplomaticRelation relation = this.GetDiplomaticRelation(otherEmpire);
		if (relation == null || (relation.State != null && relation.State.Name == newStateName))
		{
			return;
		}
		DiplomaticRelationState previousState = relation.State;
		IDatabase<DiplomaticRelationState> states = Databases.GetDatabase<DiplomaticRelationState>(false);
		DiplomaticRelationState state;
		// The database state is preferred, so the relation then carries its
		// DiplomaticAbilityChanges.
		relation.State = (states != null && states.TryGetValue(newStateName, out state)) ? state : new DiplomaticRelationState(newStateName);
		if (relation.State.DiplomaticAbilityChanges != null)
		{
			foreach (DiplomaticAbilityChange change in relation.State.DiplomaticAbilityChanges)
			{
				if (change.Operation == DiplomaticAbilityChange.AbilityOperation.Add)
				{
					// These calls go through the public methods, so each real change raises
					// OnDiplomaticAbilityChanged even when emitEvent is false.
					this.AddDiplomaticRelationAbility(otherEmpire, change.DiplomaticAbilityReference);
				}
				else
				{
					this.RemoveDiplomaticRelationAbility(otherEmpire, change.DiplomaticAbilityReference);
				}
			}
		}
		// With emitEvent false the state and abilities still change, but neither the C# event nor
		// the event service hears of it.
		if (!emitEvent)
		{
			return;
		}
		if (this.DiplomaticRelationStateChange != null)
		{
			this.DiplomaticRelationStateChange(this, new DiplomaticRelationStateChangeEventArgs(this.empire, otherEmpire, previousState, relation.State));
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			// The previous name is StaticString.Empty when the relation had no state before.
			eventService.Notify(new EventDiplomaticRelationChange(this.empire, otherEmpire, newStateName, (previousState != null) ? previousState.Name : StaticString.Empty, true, instigator));
		}
	}

	/// <summary>
	/// Creates the relation if it is missing. Does nothing when the ability name has no definition.
	/// The ability is stamped with the current turn, or 0 without a game.
	/// </summary>
	public void AddDiplomaticRelationAbility(Empire otherEmpire, StaticString abilityName)
	{
		DiplomaticRelation relation = this.GetDiplomaticRelation(otherEmpire);
		DiplomaticAbilityDefinition definition = DepartmentOfForeignAffairs.GetDiplomaticAbilityDefinition(abilityName);
		if (relation == null || definition == null)
		{
			return;
		}
		int turn = (this.Game != null) ? this.Game.Turn : 0;
		if (relation.AddAbility(new DiplomaticAbility(definition, turn)) && this.OnDiplomaticAbilityChanged != null)
		{
			this.OnDiplomaticAbilityChanged(this, new DiplomaticAbilityChangeEventArgs(this.empire, otherEmpire, definition, DiplomaticAbilityChangeEventArgs.ChangeAction.Add));
		}
	}

	public void RemoveDiplomaticRelationAbility(Empire otherEmpire, StaticString abilityName)
	{
		DiplomaticRelation relation = this.GetDiplomaticRelation(otherEmpire);
		if (relation == null)
		{
			return;
		}
		// The event carries the definition of the ability actually removed; nothing is raised when
		// the relation did not have it.
		DiplomaticAbility removed = relation.RemoveAbility(abilityName);
		if (removed != null && this.OnDiplomaticAbilityChanged != null)
		{
			this.OnDiplomaticAbilityChanged(this, new DiplomaticAbilityChangeEventArgs(this.empire, otherEmpire, removed.Definition, DiplomaticAbilityChangeEventArgs.ChangeAction.Remove));
		}
	}

	/// <summary>
	/// The simulation object standing for the other empire in this empire's diplomacy.
	/// </summary>
	public SimulationObjectWrapper GetDiplomaticEmpireSimulationObject(int empireIndex)
	{
		SimulationObjectWrapper wrapper;
		// Created once per index: a descriptor is added when the database has one, then the object
		// is stored and attached under DiplomacySimulationObject.
		if (!this.diplomaticEmpireSimulationObjects.TryGetValue(empireIndex, out wrapper))
		{
			wrapper = new SimulationObjectWrapper("DiplomaticEmpire#" + empireIndex);
			SimulationDescriptor descriptor;
			if (Databases.GetDatabase<SimulationDescriptor>(false).TryGetValue(DepartmentOfForeignAffairs.ClassDiplomaticEmpire, out descriptor))
			{
				wrapper.AddDescriptor(descriptor, false);
			}
			this.diplomaticEmpireSimulationObjects.Add(empireIndex, wrapper);
			this.DiplomacySimulationObject.AddChild(wrapper);
		}
		return wrapper;
	}

	public float GetMinorRelationPoints(Empire majorEmpire)
	{
		float points;
		// 0 for a null empire or one never given points.
		return (majorEmpire != null && this.minorRelationPoints.TryGetValue(majorEmpire.Index, out points)) ? points : 0f;
	}

	/// <summary>
	/// Sets the minor empire's relation points toward the major empire; the trend is the last change.
	/// </summary>
	public void SetMinorRelationPoint(float points, Empire majorEmpire, bool refresh, object source = null, object reason = null)
	{
		if (majorEmpire == null)
		{
			return;
		}
		// The trend must be read before the points are overwritten on the next line. For example,
		// points going from 10 to 14 store a trend of 4; swapping the two lines would always store
		// 0.
		this.minorRelationTrends[majorEmpire.Index] = points - this.GetMinorRelationPoints(majorEmpire);
		this.minorRelationPoints[majorEmpire.Index] = points;
		DiplomaticRelation relation = this.GetDiplomaticRelation(majorEmpire);
		if (relation != null)
		{
			// The relation's own copy is kept in step with the dictionary.
			relation.RelationPoints = points;
		}
		if (refresh)
		{
			this.RefreshMinorRelationsSimulation(majorEmpire, false);
		}
		IEventService eventService = Services.GetService<IEventService>();
		// Only a minor owner and a major target produce the event, and only when the points really
		// changed. Setting the same value again gives a trend of 0 and stays silent.
		if (eventService != null && this.empire is MinorEmpire && majorEmpire is MajorEmpire && this.GetMinorRelationTrend(majorEmpire) != 0f)
		{
			eventService.Notify(new EventMinorFactionRelationChanged((MajorEmpire)majorEmpire, (MinorEmpire)this.empire));
		}
	}

	public float GetMinorRelationTrend(Empire majorEmpire)
	{
		float trend;
		return (majorEmpire != null && this.minorRelationTrends.TryGetValue(majorEmpire.Index, out trend)) ? trend : 0f;
	}

	public SimulationObjectWrapper GetMinorRelationSimulationWrapper(Empire majorEmpire)
	{
		if (majorEmpire == null)
		{
			return null;
		}
		SimulationObjectWrapper wrapper;
		// Created once per major index, with the ClassMinorRelation descriptor added when the
		// database has it.
		if (!this.minorRelationSimulationWrappers.TryGetValue(majorEmpire.Index, out wrapper))
		{
			wrapper = new SimulationObjectWrapper("MinorRelation#" + majorEmpire.Index);
			SimulationDescriptor descriptor;
			if (Databases.GetDatabase<SimulationDescriptor>(false).TryGetValue(DepartmentOfForeignAffairs.ClassMinorRelation, out descriptor))
			{
				wrapper.AddDescriptor(descriptor, false);
			}
			this.minorRelationSimulationWrappers.Add(majorEmpire.Index, wrapper);
		}
		return wrapper;
	}

	public void RefreshMinorRelationsSimulation(Empire majorEmpire, bool silent)
	{
		SimulationObjectWrapper wrapper = this.GetMinorRelationSimulationWrapper(majorEmpire);
		if (wrapper != null)
		{
			wrapper.Refresh(silent);
		}
	}

	public bool CanAttack(Fleet attackingFleet, Fleet defendingFleet, List<FailureInfo> failureInfos)
	{
		// A null fleet, or a defender of this very empire, returns false without adding any
		// failure flag. The attacking fleet is checked only for null.
		if (attackingFleet == null || defendingFleet == null || defendingFleet.Empire == this.empire)
		{
			return false;
		}
		// The War ability decides. If the relation is missing, HasDiplomaticAbility creates it
		// first.
		if (DepartmentOfForeignAffairs.HasDiplomaticAbility(this.empire, defendingFleet.Empire, DiplomaticAbilityDefinition.Names.War))
		{
			return true;
		}
		return DepartmentOfForeignAffairs.Fail(failureInfos, "CannotAttackNotAtWar");
	}

	/// <summary>
	/// A star system may be invaded only while at war with its owner; the fleet is not looked at.
	/// </summary>
	public bool CanAttack(ColonizedStarSystem defendingSystem, Fleet attackingFleet, List<FailureInfo> failureInfos)
	{
		if (defendingSystem == null || defendingSystem.Empire == null || defendingSystem.Empire == this.empire)
		{
			return false;
		}
		if (DepartmentOfForeignAffairs.HasDiplomaticAbility(this.empire, defendingSystem.Empire, DiplomaticAbilityDefinition.Names.War))
		{
			return true;
		}
		return DepartmentOfForeignAffairs.Fail(failureInfos, "CannotAttackNotAtWar");
	}

	public bool CanSiege(ColonizedStarSystem defendingSystem, List<FailureInfo> failureInfos)
	{
		// Same rule as the system attack check, but the failure reports CannotSiegeNotAtWar.
		if (defendingSystem == null || defendingSystem.Empire == null || defendingSystem.Empire == this.empire)
		{
			return false;
		}
		if (DepartmentOfForeignAffairs.HasDiplomaticAbility(this.empire, defendingSystem.Empire, DiplomaticAbilityDefinition.Names.War))
		{
			return true;
		}
		return DepartmentOfForeignAffairs.Fail(failureInfos, "CannotSiegeNotAtWar");
	}

	/// <summary>
	/// Colonizing next to another empire's system is refused while at peace or allied with it.
	/// </summary>
	public bool CanColonizeNeighbours(Empire neighbour, List<FailureInfo> failureInfos)
	{
		// No neighbour, or this empire itself, sets no restriction. A relation at war or still
		// unknown also lets colonization through; only Peace or Alliance blocks it.
		if (neighbour == null || neighbour == this.empire)
		{
			return true;
		}
		if (DepartmentOfForeignAffairs.HasDiplomaticAbility(this.empire, neighbour, DiplomaticAbilityDefinition.Names.Peace) || DepartmentOfForeignAffairs.HasDiplomaticAbility(this.empire, neighbour, DiplomaticAbilityDefinition.Names.Alliance))
		{
			return DepartmentOfForeignAffairs.Fail(failureInfos, "CannotColonizeNeighbours");
		}
		return true;
	}

	public bool CanForceTruce(Empire otherEmpire, List<FailureInfo> failureInfos)
	{
		if (otherEmpire == null || otherEmpire == this.empire)
		{
			return false;
		}
		// A truce can be forced only on an empire this one is at war with.
		return DepartmentOfForeignAffairs.HasDiplomaticAbility(this.empire, otherEmpire, DiplomaticAbilityDefinition.Names.War) || DepartmentOfForeignAffairs.Fail(failureInfos, "CannotForceTruceNotAtWar");
	}

	/// <summary>
	/// A time bubble can't go on a node another empire's system influences unless at war with it.
	/// </summary>
	public bool CanPlaceTimeBubble(GameNode gameNode, List<FailureInfo> failureInfos)
	{
		if (gameNode == null)
		{
			return false;
		}
		ColonizedStarSystem influencer = gameNode.SystemWhichInfluences;
		// A node no system influences, or one influenced by an ownerless or own system, is always
		// open.
		if (influencer == null || influencer.Empire == null || influencer.Empire == this.empire)
		{
			return true;
		}
		return DepartmentOfForeignAffairs.HasDiplomaticAbility(this.empire, influencer.Empire, DiplomaticAbilityDefinition.Names.War) || DepartmentOfForeignAffairs.Fail(failureInfos, "CannotPlaceTimeBubble");
	}

	public void AddActiveContextualEffect(Empire otherEmpire, ActiveContextualDiplomacyEffectType type, string description, int remainingTurns)
	{
		ActiveContextualDiplomacyEffect effect = new ActiveContextualDiplomacyEffect(otherEmpire, type, description, remainingTurns);
		// The effect lasts remainingTurns calls of UpdateActiveContextualEffects.
		this.activeContextualDiplomacyEffects.Add(effect);
		if (this.ActiveContextualEffectsCollectionChange != null)
		{
			this.ActiveContextualEffectsCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, effect));
		}
	}

	/// <summary>
	/// Counts the active contextual effects down by one turn and drops the finished ones.
	/// </summary>
	public void UpdateActiveContextualEffects()
	{
		// Walking backwards lets RemoveAt run without skipping the next effect. An effect added
		// with 3 turns goes 2, 1, then 0 and is removed on the third call. One added with 0 or
		// fewer turns is removed on the next call.
		for (int index = this.activeContextualDiplomacyEffects.Count - 1; index >= 0; index--)
		{
			ActiveContextualDiplomacyEffect effect = this.activeContextualDiplomacyEffects[index];
			effect.RemainingTurns--;
			if (effect.RemainingTurns > 0)
			{
				continue;
			}
			this.activeContextualDiplomacyEffects.RemoveAt(index);
			if (this.ActiveContextualEffectsCollectionChange != null)
			{
				this.ActiveContextualEffectsCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, effect));
			}
		}
	}

	public void AddFactionPact(DiplomaticFactionPactEffect factionPact)
	{
		if (factionPact == null || this.diplomaticFactionPacts.Contains(factionPact))
		{
			return;
		}
		this.diplomaticFactionPacts.Add(factionPact);
		if (this.FactionPactCollectionChanged != null)
		{
			this.FactionPactCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, factionPact));
		}
	}

	public void RemoveFactionPact(DiplomaticFactionPactEffect factionPact)
	{
		// The event is raised only when the pact was really in the list.
		if (!this.diplomaticFactionPacts.Remove(factionPact))
		{
			return;
		}
		if (this.FactionPactCollectionChanged != null)
		{
			this.FactionPactCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, factionPact));
		}
	}

	/// <summary>
	/// Records a diplomatic pressure effect (a hacking program, a contextual term, ...) with the
	/// empires it involves.
	/// </summary>
	public void ApplyDiplomaticPressureEffect(object effect, params object[] parameters)
	{
		if (effect != null)
		{
			this.diplomaticPressureEffects.Add(effect);
		}
	}

	public float GetDiplomaticPressureValueTowardEmpire(Empire otherEmpire)
	{
		// Reads the computed property value, so modifiers count; the add and reset methods work on
		// the base value.
		return (otherEmpire != null) ? this.GetDiplomaticEmpireSimulationObject(otherEmpire.Index).GetPropertyValue(SimulationProperties.Diplomacy.PressureValue) : 0f;
	}

	public void AddDiplomaticPressureValueTowardEmpire(Empire otherEmpire, float value)
	{
		if (otherEmpire != null)
		{
			SimulationObjectWrapper wrapper = this.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
			// Adds to the base value, then refreshes so the computed value follows. For example, a
			// base of 2 plus 3 becomes 5.
			wrapper.SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, wrapper.GetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue) + value);
			wrapper.Refresh();
		}
	}

	public void ResetDiplomaticPressureValueTowardEmpire(Empire otherEmpire)
	{
		if (otherEmpire == null)
		{
			return;
		}
		SimulationObjectWrapper wrapper = this.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
		wrapper.SetPropertyBaseValue(SimulationProperties.Diplomacy.PressureValue, 0f);
		wrapper.Refresh();
		// The event carries no empire, so listeners learn only that some pressure was reset.
		if (this.OnPressureReset != null)
		{
			this.OnPressureReset(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// This empire left its alliance: every former ally falls back to the state given.
	/// </summary>
	public void OnAllianceRenounce(StaticString newRelationStateName)
	{
		this.IsWaitingForAllianceOrder = false;
		// The loop walks a copy, so relations created while the states change and their events run
		// cannot break the enumeration.
		foreach (DiplomaticRelation relation in this.diplomaticRelations.ToArray())
		{
			if (relation.State != null && relation.State.Name == DiplomaticRelationState.Names.Major.Alliance)
			{
				// Only this empire's side of each alliance changes here; the former ally's own
				// relation is left as it is.
				this.SetDiplomaticRelationState(relation.OtherEmpire, newRelationStateName, true);
			}
		}
	}

	// The relations toward each empire with their states and abilities, and a minor's relation points; read back, each relation finds its empires again.
	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Relations are saved keyed by empire index, and minor points keyed by major index; trends
		// are not saved.
		serializer.SerializeElement<int, DiplomaticRelation>("DiplomaticRelations", this.diplomaticRelationsByEmpireIndex);
		serializer.SerializeElement<int, float>("MinorRelationPoints", this.minorRelationPoints);
		if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
		{
			// On read, the list is rebuilt from the freshly read dictionary. Each relation is
			// handed this empire and the one found by index, and the list takes the dictionary's
			// enumeration order.
			this.diplomaticRelations.Clear();
			foreach (KeyValuePair<int, DiplomaticRelation> pair in this.diplomaticRelationsByEmpireIndex)
			{
				pair.Value.LoadGame(this.empire, this.GetEmpireByIndex(pair.Key));
				this.diplomaticRelations.Add(pair.Value);
			}
		}
	}

	private static DiplomaticAbilityDefinition GetDiplomaticAbilityDefinition(StaticString abilityName)
	{
		IDatabase<DiplomaticAbilityDefinition> database = Databases.GetDatabase<DiplomaticAbilityDefinition>(false);
		DiplomaticAbilityDefinition definition;
		// Null when the database is missing or has no such ability; callers then skip the change.
		return (database != null && database.TryGetValue(abilityName, out definition)) ? definition : null;
	}

	/// <summary>
	/// Always returns false, adding the flag when a list is given. Callers can therefore end with
	/// `return Fail(...)` or `HasDiplomaticAbility(...) || Fail(...)`.
	/// </summary>
	private static bool Fail(List<FailureInfo> failureInfos, string flag)
	{
		if (failureInfos != null)
		{
			failureInfos.Add(new FailureInfo(new StaticString(flag)));
		}
		return false;
	}
}
