/*
 * Holds an empire's senate, its election, one council per owner GUID, and the modifiers added by
 * population events. Initialization first runs the base agency's steps. It then registers two
 * turn-begin passes, one to expire laws and one for a once-a-turn government update, and seeds the
 * senate with the first government and politics definitions. Saving writes the councils, a
 * government snapshot and the active laws. Reading rebuilds the government and laws from their
 * definitions by name. OnLoadGame then joins each saved council to its owner entity, or drops it
 * when no owner is found. Councils are added, bound and removed by owner GUID, so an owner has at
 * most one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The empire's politics: its senate, its elections and one council per council owner (star
/// systems, motherships, ...).
/// </summary>
public partial class DepartmentOfDomesticAffairs : Agency
{
	/// <summary>
	/// Tag whose presence on the empire makes GovernmentGameplayUnlocked true.
	/// </summary>
	public static readonly StaticString TechnologyGovernmentGameplayDescriptorName = new StaticString("TechnologyGovernmentGameplay");

	/// <summary>
	/// Keyed by the owner's GUID rather than the owner itself. The map can therefore be saved, and
	/// joined to owners again once the entities are loaded.
	/// </summary>
	private readonly Dictionary<GameEntityGUID, Council> councilsByOwner = new Dictionary<GameEntityGUID, Council>();

	/// <summary>
	/// Modifiers of every population share this list.
	/// EndPopulationEventModifiersRelatedToPopulation tries all of them on the population it is
	/// given.
	/// </summary>
	private readonly List<SimulationDescriptor> populationEventModifiers = new List<SimulationDescriptor>();

	/// <summary>
	/// The value -1 lets the first government update run on any turn from 0 upward.
	/// </summary>
	private int governmentUpdateTurn = -1;

	public DepartmentOfDomesticAffairs(Empire empire)
		: base(empire)
	{
		// The senate is told its empire. The election gets this department, through which
		// NotifyElectionComplete can be reached.
		this.Senate = new Senate();
		this.Senate.Empire = empire;
		this.Election = new Election(this);
	}

	/// <summary>
	/// Raised by NotifyElectionComplete before the game-wide event is sent.
	/// </summary>
	public event EventHandler<ElectionCompletedEventArgs> OnElectionComplete;

	public Senate Senate { get; private set; }

	public Election Election { get; private set; }

	public IEnumerable<Council> Councils
	{
		get
		{
			return this.councilsByOwner.Values;
		}
	}

	public bool GovernmentGameplayUnlocked
	{
		get
		{
			// Returns false, without reading tags, while the empire or its simulation object is
			// missing.
			return this.empire != null && this.empire.SimulationObject != null && this.empire.GetTags().Contains(DepartmentOfDomesticAffairs.TechnologyGovernmentGameplayDescriptorName);
		}
	}

	protected override IEnumerator OnInitialize()
	{
		IEnumerator enumerator = base.OnInitialize();
		// The base initialization is run to the end first, and each value it yields is passed on,
		// before the passes are registered.
		while (enumerator != null && enumerator.MoveNext())
		{
			yield return enumerator.Current;
		}
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "UpdateActiveLaws", this.GameClientState_Turn_Begin_UpdateActiveLaws);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "UpdateGovernment", this.GameClientState_Turn_Begin_UpdateGovernment);
		// The senate starts with the first government and the first politics of the data, until its first election.
		IDatabase<GovernmentDefinition> governments = Databases.GetDatabase<GovernmentDefinition>(false);
		// A missing or empty database leaves the senate without a government until one is set
		// later.
		if (governments != null && governments.Count > 0)
		{
			this.Senate.SetGovernment(new ActiveGovernment(governments.GetValues()[0], null, 0));
		}
		IDatabase<PoliticsDefinition> politics = Databases.GetDatabase<PoliticsDefinition>(false);
		if (politics != null && politics.Count > 0)
		{
			this.Senate.MainPolitics = politics.GetValues()[0];
		}
	}

	// Each council is saved under its owner's GUID; the owner is found again once the game's entities are loaded.
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		// The keys are copied because entries are removed inside the loop. Removing from a
		// dictionary while enumerating its own key collection would throw.
		foreach (GameEntityGUID ownerGUID in new List<GameEntityGUID>(this.councilsByOwner.Keys))
		{
			IGameEntity owner;
			// Councils that already have an owner are left alone. A council is dropped when no
			// entity has its GUID or when that entity is not an ICouncilOwner.
			if (this.councilsByOwner[ownerGUID].Owner == null && gameEntityRepositoryService.TryGetValue(ownerGUID, out owner) && owner is ICouncilOwner)
			{
				this.councilsByOwner[ownerGUID].OnLoad((ICouncilOwner)owner);
			}
			else if (this.councilsByOwner[ownerGUID].Owner == null)
			{
				Diagnostics.LogError("The council of #{0} found no owner.", new object[] { ownerGUID });
				this.councilsByOwner.Remove(ownerGUID);
			}
		}
	}

	private IEnumerator GameClientState_Turn_Begin_UpdateActiveLaws(string context, string name)
	{
		// Remaining turns are first recomputed from the current turn. Then laws with a positive
		// duration that reached 0 are removed; a law with a duration of 0 or less never expires
		// here. FindAll returns a new list, so RemoveActiveLaw may change ActiveLaws during the
		// loop.
		this.Senate.ActiveLaws.ForEach(activeLaw => activeLaw.UpdateRemainingTurns(this.CurrentTurn));
		foreach (ActiveLaw activeLaw in this.Senate.ActiveLaws.FindAll(activeLaw => activeLaw.Duration > 0 && activeLaw.RemainingTurns == 0))
		{
			this.Senate.RemoveActiveLaw(activeLaw);
		}
		yield break;
	}

	// Once a turn: a game loaded at a turn goes through that turn's beginning again.
	private IEnumerator GameClientState_Turn_Begin_UpdateGovernment(string context, string name)
	{
		// Example: a save made with governmentUpdateTurn 5 and loaded at turn 5 gives 5 <= 5, so
		// the update is skipped; at turn 6 it runs and records 6.
		if (this.CurrentTurn <= this.governmentUpdateTurn)
		{
			yield break;
		}
		this.governmentUpdateTurn = this.CurrentTurn;
		// The event is sent only when UpdateGovernment reports true.
		if (this.Senate.UpdateGovernment())
		{
			this.NotifyEvent(new EventGovernmentStarted(this.empire, this.Senate.Government));
		}
		yield break;
	}

	// The councils, the government (an anarchy with the turns it had left and the government it leads to) and the laws in force; read back, each is in force again (its effects come back with it) for the turns it had left.
	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		serializer.SerializeElement<GameEntityGUID, Council>("Councils", this.councilsByOwner);
		// The snapshot built here is what is written. Its returned value is only acted on in read
		// mode.
		DepartmentOfDomesticAffairs.SavedGovernment government = serializer.SerializeElement<DepartmentOfDomesticAffairs.SavedGovernment>("Government", new DepartmentOfDomesticAffairs.SavedGovernment
		{
			Government = (this.Senate.Government != null) ? this.Senate.Government.Definition.Name.ToString() : string.Empty,
			NextGovernment = (this.Senate.Government != null && this.Senate.Government.NextGovernmentDefinition != null) ? this.Senate.Government.NextGovernmentDefinition.Name.ToString() : string.Empty,
			RemainingTurns = (this.Senate.Government != null) ? this.Senate.Government.RemainingTurns : 0,
			Cooldown = this.Senate.GovernmentChangeCooldown,
			UpdateTurn = this.governmentUpdateTurn
		});
		// When the saved government name has no definition, the senate keeps the government it
		// had, and the cooldown and update turn are not restored.
		GovernmentDefinition governmentDefinition = (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read && government != null) ? this.GetGovernmentDefinition(government.Government) : null;
		if (governmentDefinition != null)
		{
			this.Senate.SetGovernment(new ActiveGovernment(governmentDefinition, this.GetGovernmentDefinition(government.NextGovernment), government.RemainingTurns));
			this.Senate.GovernmentChangeCooldown = government.Cooldown;
			this.governmentUpdateTurn = government.UpdateTurn;
		}
		List<DepartmentOfDomesticAffairs.SavedLaw> laws = serializer.SerializeElement<DepartmentOfDomesticAffairs.SavedLaw>("ActiveLaws", this.Senate.ActiveLaws.ConvertAll(activeLaw => new DepartmentOfDomesticAffairs.SavedLaw
		{
			GUID = activeLaw.GUID,
			Law = activeLaw.LawDefinition.Name,
			BeginTurn = activeLaw.BeginTurn,
			Duration = activeLaw.Duration,
			RemainingTurns = activeLaw.RemainingTurns,
			IsForced = activeLaw.IsForced
		}), "Law");
		IDatabase<LawDefinition> database = Databases.GetDatabase<LawDefinition>(false);
		// Writing ends here. Reading without a law database restores no law.
		if (serializer.Mode != Cyrotor.Serialization.Serializer.SerializationMode.Read || laws == null || database == null)
		{
			return;
		}
		foreach (DepartmentOfDomesticAffairs.SavedLaw savedLaw in laws)
		{
			LawDefinition lawDefinition;
			// A saved law whose definition is no longer in the database is skipped without a log.
			if (database.TryGetValue(savedLaw.Law, out lawDefinition))
			{
				ActiveLaw activeLaw = new ActiveLaw(savedLaw.GUID, lawDefinition, savedLaw.BeginTurn, savedLaw.Duration);
				activeLaw.IsForced = savedLaw.IsForced;
				// The saved count is assigned after construction, so the law resumes with the
				// turns it had left when saved.
				activeLaw.RemainingTurns = savedLaw.RemainingTurns;
				this.Senate.AddActiveLaw(activeLaw);
			}
		}
	}

	public Council AddCouncilTo<T>(T owner) where T : ICouncilOwner
	{
		Council council;
		// An owner that already has a council gets that council back; no second one is made.
		if (!this.councilsByOwner.TryGetValue(owner.GUID, out council))
		{
			council = new Council(owner);
			this.councilsByOwner.Add(owner.GUID, council);
		}
		return council;
	}

	/// <summary>
	/// Gives the owner a council that already exists (e.g. one kept while the owner had no empire).
	/// </summary>
	public void BindCouncilTo<T>(T owner, Council council) where T : ICouncilOwner
	{
		// Without a council to bind, the owner gets its existing council or a new one.
		if (council == null)
		{
			this.AddCouncilTo(owner);
			return;
		}
		// The council is tied to the owner first. Any council stored under the owner's GUID is
		// then replaced.
		council.OnLoad(owner);
		this.councilsByOwner[owner.GUID] = council;
	}

	public Council RemoveCouncilFrom<T>(T owner) where T : ICouncilOwner
	{
		Council council;
		// Returns null when the owner had no council. Otherwise the removed council is returned
		// and can be given to an owner later through BindCouncilTo.
		if (!this.councilsByOwner.TryGetValue(owner.GUID, out council))
		{
			return null;
		}
		this.councilsByOwner.Remove(owner.GUID);
		return council;
	}

	public Council GetCouncil(ICouncilOwner owner)
	{
		Council council;
		// A null owner gives null instead of a lookup.
		return (owner != null && this.councilsByOwner.TryGetValue(owner.GUID, out council)) ? council : null;
	}

	public void NotifyElectionComplete(ElectionResult senateElectionResult)
	{
		// Listeners of OnElectionComplete are called first, then the event service is notified.
		// Either one may be absent.
		if (this.OnElectionComplete != null)
		{
			this.OnElectionComplete(this, new ElectionCompletedEventArgs(senateElectionResult));
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventElectionFinished(this.empire, senateElectionResult));
		}
	}

	public void AddPopulationEventModifier(Population population, SimulationDescriptor modifier)
	{
		if (population == null || modifier == null)
		{
			return;
		}
		population.AddDescriptor(modifier, false);
		// The modifier is recorded again on each call, even if the same one is already in the
		// list.
		this.populationEventModifiers.Add(modifier);
	}

	/// <summary>
	/// Removes from the population the modifiers that population events put on it.
	/// </summary>
	public void EndPopulationEventModifiersRelatedToPopulation(Population population)
	{
		if (population == null)
		{
			return;
		}
		// Every recorded modifier is removed from this population, whichever population it was
		// added to. The list itself is left unchanged.
		for (int index = this.populationEventModifiers.Count - 1; index >= 0; index--)
		{
			population.RemoveDescriptor(this.populationEventModifiers[index]);
		}
	}

	/// <summary>
	/// Definitions are saved by name and looked up again in the government database when read.
	/// RemainingTurns and Cooldown resume the anarchy and the change delay.
	/// </summary>
	private class SavedGovernment
	{
		public string Government;

		public string NextGovernment;

		public int RemainingTurns;

		public int Cooldown;

		public int UpdateTurn;
	}

	/// <summary>
	/// The law is saved by name, so it can only be restored while a definition of that name exists.
	/// </summary>
	private class SavedLaw
	{
		public GameEntityGUID GUID;

		public string Law;

		public int BeginTurn;

		public int Duration;

		public int RemainingTurns;

		public bool IsForced;
	}
}
