/*
 * Tracks one planet curiosity through Available, InProgress and Discovered, with a per-empire flag
 * of who has discovered it and an optional list of empire indices allowed to see it. Load attaches
 * the controller (a planet gives the node) and loads the effect. Discover sets the flags, applies
 * the effect to each empire and posts a discovery event for each one. MarkAsInProgress, Discover
 * and a non-silent detach raise StateChanged; Release drops the controller and every subscriber.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// A curiosity on a planet: who may see and search it, whether it is being searched, and the
/// controller (planet) it sits on.
/// </summary>
public class Curiosity : IGameEntity
{
	private readonly bool[] discoveredByEmpire;

	private int[] authorizedEmpires;

	public Curiosity(GameEntityGUID guid, CuriosityDefinition curiosityDefinition, int empireCount, CuriosityEffect effect = null)
	{
		this.GUID = guid;
		this.CuriosityDefinition = curiosityDefinition;
		this.Effect = effect;
		// A negative empire count gives an empty array: IsDiscoveredBy is then false for every
		// empire and Discover records no flags, but it still applies effects and changes state.
		this.discoveredByEmpire = new bool[Math.Max(0, empireCount)];
	}

	public enum States
	{
		Available,
		InProgress,
		Discovered
	}

	public event EventHandler StateChanged;

	public GameEntityGUID GUID { get; private set; }

	public CuriosityDefinition CuriosityDefinition { get; private set; }

	public CuriosityEffect Effect { get; private set; }

	public ICuriosityController CuriosityController { get; private set; }

	public Curiosity.States State { get; private set; }

	public bool Indestructible { get; set; }

	public StaticString Name
	{
		get
		{
			return (this.CuriosityDefinition != null) ? this.CuriosityDefinition.Name : StaticString.Empty;
		}
	}

	public void Load(ICuriosityController curiosityController)
	{
		this.CuriosityController = curiosityController;
		if (this.Effect != null)
		{
			this.Effect.Load();
		}
	}

	public void DetachFromController(bool silent)
	{
		// A silent detach leaves subscribers unaware that the controller is gone.
		this.CuriosityController = null;
		if (!silent)
		{
			this.OnStateChanged();
		}
	}

	public StarSystemNode GetNode()
	{
		Planet planet = this.CuriosityController as Planet;
		return (planet != null) ? planet.GetNode() : null;
	}

	/// <summary>
	/// Only the empires given may see and search the curiosity (null: every empire).
	/// </summary>
	public void RestrictToEmpires(int[] empireIndices)
	{
		this.authorizedEmpires = empireIndices;
	}

	public bool IsAuthorized(Empire empire)
	{
		// A null list allows every non-null empire, while an empty array allows none.
		return empire != null && (this.authorizedEmpires == null || Array.IndexOf(this.authorizedEmpires, empire.Index) >= 0);
	}

	public bool IsDiscoveredBy(Empire empire)
	{
		return empire != null && empire.Index >= 0 && empire.Index < this.discoveredByEmpire.Length && this.discoveredByEmpire[empire.Index];
	}

	public bool CanBeSeen(Empire empire, List<FailureInfo> failureInfos = null)
	{
		// Once any empire discovers it, the state is Discovered and no empire can see it,
		// including empires that have not discovered it; failureInfos is not filled here.
		return this.State != Curiosity.States.Discovered && this.IsAuthorized(empire);
	}

	public bool CanBeSearched(Empire empire, IGameEntity searcher = null, List<FailureInfo> failureInfos = null)
	{
		if (!this.CanBeSeen(empire, failureInfos))
		{
			return false;
		}
		// InProgress blocks every empire, including the one whose search is running.
		if (this.State == Curiosity.States.InProgress)
		{
			if (failureInfos != null)
			{
				failureInfos.Add(new FailureInfo(new StaticString("CuriosityInProgress")));
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// The first expedition of the definition the empire may use on this curiosity.
	/// </summary>
	public PlanetCuriosityExpeditionDefinition GetBestPlanetCuriosityExpeditionDefinition(Empire empire)
	{
		if (this.CuriosityDefinition == null || this.CuriosityDefinition.PlanetCuriosityExpeditionDefinitions == null || !this.CanBeSearched(empire))
		{
			return null;
		}
		PlanetCuriosityExpeditionDefinition[] definitions = this.CuriosityDefinition.PlanetCuriosityExpeditionDefinitions;
		// The first entry is returned whatever the empire; an empty array gives null.
		return (definitions.Length > 0) ? definitions[0] : null;
	}

	public void MarkAsInProgress()
	{
		this.State = Curiosity.States.InProgress;
		this.OnStateChanged();
	}

	/// <summary>
	/// The empires discover the curiosity; its effect applies to each of them.
	/// </summary>
	public void Discover(Empire[] empires, int seed)
	{
		if (empires == null)
		{
			return;
		}
		for (int index = 0; index < empires.Length; index++)
		{
			Empire empire = empires[index];
			if (empire == null)
			{
				continue;
			}
			// An index outside the array gets no flag, but its effect and notification still
			// happen.
			if (empire.Index >= 0 && empire.Index < this.discoveredByEmpire.Length)
			{
				this.discoveredByEmpire[empire.Index] = true;
			}
			List<CuriosityEffectInfo> curiosityEffectInfos = new List<CuriosityEffectInfo>();
			// Every empire in the call gets the same seed, so seeded effects draw alike for all of
			// them.
			CuriosityEffectInfo curiosityEffectInfo = (this.Effect != null) ? this.Effect.ApplyEffect(empire, this.CuriosityController, seed) : null;
			if (curiosityEffectInfo != null)
			{
				curiosityEffectInfos.Add(curiosityEffectInfo);
			}
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventCuriosityDiscovered(empire, this, curiosityEffectInfos));
			}
		}
		// The state is set after the loop, so an empty array, or one holding only nulls, still
		// marks the curiosity Discovered and raises StateChanged.
		this.State = Curiosity.States.Discovered;
		this.OnStateChanged();
	}

	public void Release()
	{
		this.CuriosityController = null;
		// With the subscribers cleared, later state changes notify nobody.
		this.StateChanged = null;
	}

	private void OnStateChanged()
	{
		if (this.StateChanged != null)
		{
			this.StateChanged(this, EventArgs.Empty);
		}
	}
}
