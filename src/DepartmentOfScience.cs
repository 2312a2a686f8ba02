/*
 * Tracks one empire's research through a set of researched technology names, the constructions in
 * progress, a pending research queue, a suggested list and the names bought out this turn.
 * UnlockTechnology is the only place that adds to the researched set, and each added name is also
 * recorded against the empire's index in a static map that every instance shares. Its flags decide
 * whether descriptors are applied, the queue entry is completed, the empire is refreshed and
 * listeners are told. On load, the saved names are replayed through UnlockTechnology and the
 * in-progress and queued researches are rebuilt from their saved stocks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The empire's research: which technologies it has researched, the research queue and what is in
/// progress. Researching a technology gives the empire's research object the technology's tag.
/// </summary>
public partial class DepartmentOfScience : Agency
{
	public static readonly StaticString AdvancedResearchLaw = new StaticString("LawAdvancedResearch");

	public static readonly StaticString OmniscienceDescriptorPrefix = new StaticString("Omniscience");

	/// <summary>
	/// Static, so every DepartmentOfScience writes to it. Each value is a set of empire indices, so
	/// an empire that unlocks the same technology twice counts once.
	/// </summary>
	private static readonly Dictionary<StaticString, HashSet<int>> EmpiresByTechnologyUnlock = new Dictionary<StaticString, HashSet<int>>();

	/// <summary>
	/// UnlockTechnology stops as soon as Add on this set returns false, which keeps a second unlock
	/// of the same name from repeating its effects.
	/// </summary>
	private readonly HashSet<StaticString> researchedTechnologies = new HashSet<StaticString>();

	private readonly HashSet<StaticString> technologiesBoughtOutThisTurn = new HashSet<StaticString>();

	/// <summary>
	/// ResearchesInProgress returns this list itself, so a change made through that property
	/// changes this state.
	/// </summary>
	private readonly List<Construction> researchesInProgress = new List<Construction>();

	private readonly List<TechnologyDefinition> suggestedTechnologies = new List<TechnologyDefinition>();

	public DepartmentOfScience(Empire empire)
		: base(empire)
	{
		this.ResearchQueue = new ConstructionQueue();
		// The wrapper is named after the empire, e.g. an empire named Alpha gets "Research#Alpha".
		this.ResearchSimulationObjectWrapper = new SimulationObjectWrapper("Research#" + empire.Name);
		// This is a read-only view over the live list, so removals made later by UnlockTechnology
		// or PostFactionTraitCommandsExecution show through it.
		this.SuggestedTechnologies = this.suggestedTechnologies.AsReadOnly();
	}

	public event EventHandler<ConstructionChangeEventArgs> ResearchQueueChanged;

	public event EventHandler<TechnologyLinkDefinition> TechnologyLinkUnlocked;

	public delegate void TechnologyUnlockedEventHandler(object sender, ConstructibleElement technology);

	public event DepartmentOfScience.TechnologyUnlockedEventHandler TechnologyUnlocked;

	public ConstructionQueue ResearchQueue { get; private set; }

	public List<Construction> ResearchesInProgress
	{
		get
		{
			return this.researchesInProgress;
		}
	}

	public SimulationObjectWrapper ResearchSimulationObjectWrapper { get; private set; }

	public ReadOnlyCollection<TechnologyDefinition> SuggestedTechnologies { get; private set; }

	public bool HasOmniscience { get; set; }

	/// <summary>
	/// How many empires have researched the technology.
	/// </summary>
	public static int GetEmpiresTechnologyUnlocks(StaticString technologyName)
	{
		HashSet<int> empires;
		// For example, if empires 0 and 3 have unlocked a name, the result is 2. A name nobody has
		// unlocked gives 0.
		return DepartmentOfScience.EmpiresByTechnologyUnlock.TryGetValue(technologyName, out empires) ? empires.Count : 0;
	}

	// The researched technologies; read back, each is unlocked again (its descriptors come back with the empire's).
	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		List<StaticString> researched = serializer.SerializeElement<StaticString>("ResearchedTechnologies", new List<StaticString>(this.researchedTechnologies), "Technology");
		if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read && researched != null)
		{
			foreach (StaticString technologyName in researched)
			{
				// Replays the name silently, with no descriptors, events or refresh, and is not
				// counted as a buyout. A name already in the set is skipped by UnlockTechnology.
				this.UnlockTechnology(technologyName, true, false, false, false, true, false);
			}
		}
		List<DepartmentOfScience.SavedResearch> inProgress = serializer.SerializeElement<DepartmentOfScience.SavedResearch>("ResearchesInProgress", DepartmentOfScience.SavedResearch.Save(this.researchesInProgress), "Research");
		List<DepartmentOfScience.SavedResearch> queued = serializer.SerializeElement<DepartmentOfScience.SavedResearch>("ResearchQueue", DepartmentOfScience.SavedResearch.Save(this.ResearchQueue.PendingConstructions), "Research");
		if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
		{
			// Both collections are emptied first, so the loaded entries replace the current ones
			// instead of being appended to them.
			this.researchesInProgress.Clear();
			this.ResearchQueue.Clear();
			// A null list from the serializer leaves that collection empty.
			for (int index = 0; inProgress != null && index < inProgress.Count; index++)
			{
				this.researchesInProgress.Add(this.LoadResearch(inProgress[index], Construction.States.InProgress));
			}
			for (int index = 0; queued != null && index < queued.Count; index++)
			{
				this.ResearchQueue.Enqueue(this.LoadResearch(queued[index], Construction.States.Pending));
			}
		}
	}

	private Construction LoadResearch(DepartmentOfScience.SavedResearch savedResearch, Construction.States state)
	{
		Construction construction = this.CreateResearch(savedResearch.GUID, DepartmentOfScience.FindTechnologyDefinition(savedResearch.Technology));
		// Copies stocks by index up to the shorter length. For example, with 2 costs and 3 saved
		// stocks, only the first 2 are restored. With 3 costs and 2 saved stocks, the third keeps
		// its created value.
		for (int index = 0; index < construction.CurrentStocks.Length && index < savedResearch.Stocks.Count; index++)
		{
			construction.CurrentStocks[index].Stock = savedResearch.Stocks[index];
		}
		construction.State = state;
		return construction;
	}

	public bool IsResearched(StaticString technologyName)
	{
		return !StaticString.IsNullOrEmpty(technologyName) && this.researchedTechnologies.Contains(technologyName);
	}

	public ScienceConstructibleElement.State GetTechnologyState(ScienceConstructibleElement technologyDefinition)
	{
		// Only a null definition yields NotAvailable. The name overload never returns it.
		return (technologyDefinition != null) ? this.GetTechnologyState(technologyDefinition.Name) : ScienceConstructibleElement.State.NotAvailable;
	}

	public ScienceConstructibleElement.State GetTechnologyState(StaticString technologyName)
	{
		// The checks run in this order, so a technology that is researched but still queued
		// reports Researched, and one both in progress and queued reports InProgress.
		if (this.IsResearched(technologyName))
		{
			return ScienceConstructibleElement.State.Researched;
		}
		if (this.researchesInProgress.Exists(construction => construction.ConstructibleElement != null && construction.ConstructibleElement.Name == technologyName))
		{
			return ScienceConstructibleElement.State.InProgress;
		}
		if (this.ResearchQueue.Exists(construction => construction.ConstructibleElement != null && construction.ConstructibleElement.Name == technologyName))
		{
			return ScienceConstructibleElement.State.Queued;
		}
		return ScienceConstructibleElement.State.Available;
	}

	/// <summary>
	/// Turns left before the technology is researched, from its costs and the empire's stocks.
	/// </summary>
	public int GetTechnologyRemainingTurn(TechnologyDefinition technologyDefinition)
	{
		// Researched, null and non-costed technologies all report 0 turns. Otherwise the turn
		// count comes from the treasury's out parameter, and the call's return value is ignored.
		if (technologyDefinition == null || this.IsResearched(technologyDefinition.Name))
		{
			return 0;
		}
		ICostProvider costProvider = technologyDefinition as ICostProvider;
		if (costProvider == null)
		{
			return 0;
		}
		int turns;
		DepartmentOfTheTreasury.GetRemainingTurns(this.empire, this.empire as ICostResolutionContext, costProvider, out turns);
		return turns;
	}

	public bool HasBuyoutTechnologyThisTurn(StaticString technologyName)
	{
		return this.technologiesBoughtOutThisTurn.Contains(technologyName);
	}

	public void MarkTechnologyAsBoughtOut(StaticString technologyName)
	{
		this.technologiesBoughtOutThisTurn.Add(technologyName);
	}

	public void ClearTechnologiesBoughtOutThisTurn()
	{
		this.technologiesBoughtOutThisTurn.Clear();
	}

	public bool IsTradable(TechnologyDefinition technologyDefinition)
	{
		// A technology is tradable exactly when this empire has researched it.
		return technologyDefinition != null && this.IsResearched(technologyDefinition.Name);
	}

	public bool IsTechnologyQuadrantFullyResearched(StaticString quadrantName)
	{
		IDatabase<TechnologyDefinition> database = Databases.GetDatabase<TechnologyDefinition>(false);
		if (database == null)
		{
			return false;
		}
		// Set once any technology belongs to the quadrant. An empty quadrant or a missing database
		// therefore gives false.
		bool any = false;
		foreach (TechnologyDefinition technologyDefinition in database.GetValues())
		{
			if (technologyDefinition.TechnologyStage == null || technologyDefinition.TechnologyStage.TechnologyQuadrant == null || technologyDefinition.TechnologyStage.TechnologyQuadrant.Name != quadrantName)
			{
				continue;
			}
			any = true;
			// Returns false at the first technology in the quadrant that is not researched, e.g. a
			// quadrant with 3 technologies and 2 researched gives false.
			if (!this.IsResearched(technologyDefinition.Name))
			{
				return false;
			}
		}
		return any;
	}

	public SimulationDescriptor GetOmniscienceDescriptor(TechnologyDefinition technologyDefinition)
	{
		if (technologyDefinition == null)
		{
			return null;
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor;
		// The lookup key is the Omniscience prefix joined with the technology's name. A missing
		// database or key gives null.
		if (database != null && database.TryGetValue(new StaticString(DepartmentOfScience.OmniscienceDescriptorPrefix + technologyDefinition.Name), out descriptor))
		{
			return descriptor;
		}
		return null;
	}

	/// <summary>
	/// Marks the technology as researched (free of cost) and tells the listeners.
	/// </summary>
	public void UnlockTechnology(string technologyName, bool silent, bool applyDescriptors, bool notifyUnlocks, bool refresh, bool removeFromQueue, bool isBuyout)
	{
		StaticString name = new StaticString(technologyName);
		// An empty name or one already researched returns here, so no later step (queue removal,
		// descriptors, events) runs twice.
		if (StaticString.IsNullOrEmpty(name) || !this.researchedTechnologies.Add(name))
		{
			return;
		}
		HashSet<int> empires;
		if (!DepartmentOfScience.EmpiresByTechnologyUnlock.TryGetValue(name, out empires))
		{
			empires = new HashSet<int>();
			DepartmentOfScience.EmpiresByTechnologyUnlock.Add(name, empires);
		}
		empires.Add(this.empire.Index);
		if (isBuyout)
		{
			this.technologiesBoughtOutThisTurn.Add(name);
		}
		// The element may not be a TechnologyDefinition, for example a stage. In that case the
		// suggestion removal below is skipped, and technologyDefinition stays null for the event
		// further down.
		ScienceConstructibleElement technology = DepartmentOfScience.FindScienceElement(name);
		TechnologyDefinition technologyDefinition = technology as TechnologyDefinition;
		if (technologyDefinition != null)
		{
			this.suggestedTechnologies.Remove(technologyDefinition);
		}
		if (removeFromQueue)
		{
			// Only the first matching queued construction is removed. It is marked Completed and
			// reported with the Completed action.
			Construction queued = this.ResearchQueue.Get(construction => construction.ConstructibleElement != null && construction.ConstructibleElement.Name == name);
			if (queued != null)
			{
				this.ResearchQueue.Remove(queued);
				queued.State = Construction.States.Completed;
				this.OnResearchQueueChanged(ConstructionChangeEventAction.Completed, queued);
			}
		}
		// The tag and descriptors are applied only when the empire has a simulation object. The
		// wrapper is refreshed only when the technology has a descriptor list.
		if (applyDescriptors && this.empire.SimulationObject != null)
		{
			this.empire.GetTags().AddTag(name);
			if (technology != null && technology.Descriptors != null)
			{
				// The research object carries what was researched: technology prerequisites and the
				// stages' technology counts read it. The empire holds the effects, which reach its
				// star systems and fleets.
				foreach (SimulationDescriptor descriptor in technology.Descriptors)
				{
					if (descriptor != null)
					{
						this.ResearchSimulationObjectWrapper.AddDescriptor(descriptor, true);
						this.empire.AddDescriptor(descriptor, true);
					}
				}
				this.ResearchSimulationObjectWrapper.Refresh(silent);
			}
		}
		// Refreshing the empire is independent of applyDescriptors, so a caller may apply
		// descriptors and refresh later.
		if (refresh)
		{
			this.empire.Refresh(silent);
		}
		// Notification needs the element to have been found. Stages raise the stage event, and
		// every other element raises EventTechnologyUnlocked with its TechnologyDefinition.
		if (notifyUnlocks && technology != null)
		{
			if (this.TechnologyUnlocked != null)
			{
				this.TechnologyUnlocked(this, technology);
			}
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				if (technology is TechnologyStageDefinition)
				{
					eventService.Notify(new EventTechnologyStageUnlocked(this.empire));
				}
				else
				{
					eventService.Notify(new EventTechnologyUnlocked(this.empire, technologyDefinition));
				}
			}
		}
	}

	public void NotifyTechnologyLinkUnlocked(TechnologyLinkDefinition technologyLink)
	{
		// Raised only when a caller invokes this method. Nothing in UnlockTechnology raises it.
		if (this.TechnologyLinkUnlocked != null)
		{
			this.TechnologyLinkUnlocked(this, technologyLink);
		}
	}

	/// <summary>
	/// Faction traits may have granted technologies: they are no longer suggested.
	/// </summary>
	public void PostFactionTraitCommandsExecution()
	{
		// Drops null entries as well as researched technologies.
		this.suggestedTechnologies.RemoveAll(technologyDefinition => technologyDefinition == null || this.IsResearched(technologyDefinition.Name));
	}

	private void OnResearchQueueChanged(ConstructionChangeEventAction action, Construction construction)
	{
		if (this.ResearchQueueChanged != null)
		{
			this.ResearchQueueChanged(this, new ConstructionChangeEventArgs(action, construction));
		}
	}

	// A research as a save holds it: its GUID, technology and what has been put into each of its costs.
	private class SavedResearch
	{
		public GameEntityGUID GUID;

		public string Technology;

		public List<float> Stocks;

		/// <summary>
		/// Each construction must have a ConstructibleElement, since its name is read. Stocks are
		/// saved in index order because LoadResearch restores them by index.
		/// </summary>
		public static List<DepartmentOfScience.SavedResearch> Save(IEnumerable<Construction> constructions)
		{
			List<DepartmentOfScience.SavedResearch> savedResearches = new List<DepartmentOfScience.SavedResearch>();
			foreach (Construction construction in constructions)
			{
				List<float> stocks = new List<float>();
				for (int index = 0; index < construction.CurrentStocks.Length; index++)
				{
					stocks.Add(construction.CurrentStocks[index].Stock);
				}
				savedResearches.Add(new DepartmentOfScience.SavedResearch
				{
					GUID = construction.GUID,
					Technology = construction.ConstructibleElement.Name,
					Stocks = stocks
				});
			}
			return savedResearches;
		}
	}
}
