/*
 * Models an empire's senate as a simulation object that holds senators, active laws and a
 * government, and it pushes their descriptors onto the owning empire. ParseElectionResult seats up
 * to three senators and sets the main politics. AddActiveLaw and RemoveActiveLaw apply law effects
 * to the empire and raise OnActiveLawCollectionChanged. SetGovernment swaps governments, and it is
 * driven by UpdateGovernment each turn and by ServerTriggerRebellion. The static Can checks
 * collect failure flags. Empire should be set before a government is applied, because government
 * descriptors go straight onto it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An empire's senate: its simulation object carries the government and the laws in force.
/// </summary>
public class Senate : SimulationObjectWrapper, ICostResolutionContext, IElectionResultInterpreter, IRepresentativesOwner, IRandomSeedProvider, IMaxElectionCandidateProvider
{
	/// <summary>
	/// Caps the number of seats ParseElectionResult fills, and is reported as MaxCandidates.
	/// </summary>
	public const int MaxSenatorCount = 3;

	public static readonly StaticString ReadOnlyGovernmentDictatorshipCommon = new StaticString("GovernmentDictatorshipCommon");

	public static readonly StaticString ClassSenate = new StaticString("ClassSenate");

	public static readonly StaticString LawCancellationCostProperty = new StaticString("LawCancellationCost");

	public static readonly StaticString FailureLawAlreadyActive = new StaticString("LawFailureAlreadyActive");

	public static readonly StaticString FailureLawForced = new StaticString("LawFailureForced");

	public static readonly StaticString FailureLawNoCancel = new StaticString("LawFailureNoCancel");

	public static readonly StaticString FailureLawNotActive = new StaticString("LawFailureNotActive");

	public static readonly StaticString FailureLawPoliticsNotInSenate = new StaticString("LawFailurePoliticsNotInSenate");

	public static readonly StaticString FailureGovernmentCooldown = new StaticString("GovernmentFailureCooldown");

	public static readonly StaticString FailureGovernmentSame = new StaticString("GovernmentFailureSame");

	public static readonly StaticString FailureGovernmentHappiness = new StaticString("GovernmentFailureHappiness");

	/// <summary>
	/// Keyed by politics name. AddPoliticsExperience adds to it, and a politics never recorded
	/// reads as 0.
	/// </summary>
	private readonly Dictionary<StaticString, float> politicsExperience = new Dictionary<StaticString, float>();

	private PoliticsDefinition mainPolitics;

	public Senate() : base(new StaticString("Senate"))
	{
		// Adds the class descriptor when the descriptor database is loaded. No listener can have
		// subscribed yet, so the DescriptorCollectionChanged event raised by the override reaches
		// no one.
		SimulationDescriptor classDescriptor;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		if (database != null && database.TryGetValue(Senate.ClassSenate, out classDescriptor))
		{
			this.AddDescriptor(classDescriptor, false);
		}
	}

	public event EventHandler<GovernmentChangeEventArgs> OnGovernmentChanged;

	public event EventHandler OnNumberOfNewlyActiveLawSlotsChanged;

	public Empire Empire { get; set; }

	public event CollectionChangeEventHandler OnActiveLawCollectionChanged;

	public event CollectionChangeEventHandler DescriptorCollectionChanged;

	public enum ElectionResultCode
	{
		Valid,
		NullCandidates,
		NullCandidateData,
		NullPolitics
	}

	public List<ActiveLaw> ActiveLaws { get; } = new List<ActiveLaw>();

	public List<Senator> Senators { get; } = new List<Senator>();

	public PoliticalSupportHistory PoliticalSupportHistory { get; } = new PoliticalSupportHistory();

	public ActiveGovernment Government { get; private set; }

	/// <summary>
	/// Callers set this. UpdateGovernment lowers it by one per call, and CanChangeGovernment
	/// refuses a change while it is above 0.
	/// </summary>
	public int GovernmentChangeCooldown { get; set; }

	public bool HasChangedGovernment { get; private set; }

	public bool HasChangedMainPolitics { get; private set; }

	public PoliticsDefinition MainPolitics
	{
		get
		{
			return this.mainPolitics;
		}
		set
		{
			// The first assignment from null does not count as a change, and neither does
			// assigning the same definition again.
			if (this.mainPolitics != null && value != this.mainPolitics)
			{
				this.HasChangedMainPolitics = true;
			}
			this.mainPolitics = value;
		}
	}

	public StaticString MainPoliticsName
	{
		get
		{
			return (this.mainPolitics != null) ? this.mainPolitics.Name : StaticString.Empty;
		}
	}

	/// <summary>
	/// The senator with the most support.
	/// </summary>
	public Senator PrimeSenator
	{
		get
		{
			Senator prime = null;
			foreach (Senator senator in this.Senators)
			{
				// The strict comparison keeps the earlier senator on a tie, so list order decides
				// between equal support. With no senators the result is null.
				if (prime == null || senator.Support > prime.Support)
				{
					prime = senator;
				}
			}
			return prime;
		}
	}

	public int RepresentativesCount
	{
		get
		{
			return this.Senators.Count;
		}
	}

	public int RandomSeed
	{
		get
		{
			// Derived from the empire's GUID, so the seed follows the empire; without an empire it
			// is 0.
			return (this.Empire != null) ? this.Empire.GUID.ToInt32(null) : 0;
		}
	}

	public int MaxCandidates
	{
		get
		{
			return Senate.MaxSenatorCount;
		}
	}

	Cyrotor.Unity.Simulation.SimulationObject ICostResolutionContext.StockLocationSimulationObject
	{
		get
		{
			return (this.Empire != null) ? this.Empire.SimulationObject : null;
		}
	}

	IGameEntity ICostResolutionContext.StockLocation
	{
		get
		{
			return this.Empire;
		}
	}

	public static bool CanActivateLaw(Senate senate, LawDefinition lawDefinition, ref List<StaticString> failureFlags)
	{
		if (senate == null || lawDefinition == null)
		{
			return false;
		}
		bool canActivate = true;
		foreach (ActiveLaw activeLaw in senate.ActiveLaws)
		{
			if (activeLaw.LawDefinition == lawDefinition)
			{
				Senate.AddFailure(ref failureFlags, Senate.FailureLawAlreadyActive);
				canActivate = false;
				break;
			}
		}
		// The politics check is skipped for an empty senate, and both checks always run. Example:
		// a law that is already active and whose politics has no senator yields two flags.
		if (lawDefinition.Politics != null && senate.Senators.Count > 0 && !senate.Senators.Exists(senator => senator.Politics == lawDefinition.Politics))
		{
			Senate.AddFailure(ref failureFlags, Senate.FailureLawPoliticsNotInSenate);
			canActivate = false;
		}
		return canActivate;
	}

	public static bool CanCancelLaw(Senate senate, ActiveLaw activeLaw, bool force, ref List<StaticString> failureFlags)
	{
		if (senate == null || activeLaw == null || !senate.ActiveLaws.Contains(activeLaw))
		{
			// A null senate, a null law and a law not in this senate all report the same flag.
			Senate.AddFailure(ref failureFlags, Senate.FailureLawNotActive);
			return false;
		}
		// Forcing skips the forced and no-cancel checks, but not the membership check above.
		if (force)
		{
			return true;
		}
		if (activeLaw.IsForced)
		{
			Senate.AddFailure(ref failureFlags, Senate.FailureLawForced);
			return false;
		}
		if (activeLaw.NoCancel)
		{
			Senate.AddFailure(ref failureFlags, Senate.FailureLawNoCancel);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The empire's cancellation cost property, one share for each turn the law still had to run.
	/// </summary>
	public static float ComputeLawCancellationCost(Senate senate, ActiveLaw activeLaw)
	{
		if (senate == null || activeLaw == null || senate.Empire == null)
		{
			return 0f;
		}
		float costPerTurn = senate.Empire.GetPropertyValue(Senate.LawCancellationCostProperty);
		// At least one turn is charged. Example: a cost per turn of 10 gives 30 with 3 turns left,
		// and 10 with 0 or fewer.
		return costPerTurn * Math.Max(1, activeLaw.RemainingTurns);
	}

	public static bool CanChangeGovernment(Senate senate, GovernmentDefinition currentGovernment, GovernmentDefinition nextGovernment, ref List<StaticString> failureFlags)
	{
		if (senate == null || nextGovernment == null)
		{
			return false;
		}
		// All three checks run and each adds its own flag, so the list shows every reason at once.
		// A null senate or a null target returns false with no flag.
		bool canChange = true;
		if (currentGovernment == nextGovernment)
		{
			Senate.AddFailure(ref failureFlags, Senate.FailureGovernmentSame);
			canChange = false;
		}
		if (senate.GovernmentChangeCooldown > 0)
		{
			Senate.AddFailure(ref failureFlags, Senate.FailureGovernmentCooldown);
			canChange = false;
		}
		// The happiness check needs the empire; without one it is skipped.
		if (senate.Empire != null && senate.Empire.GetPropertyValue(SimulationProperties.Empire.Happiness) < nextGovernment.GetRequiredHappiness(senate.Empire))
		{
			Senate.AddFailure(ref failureFlags, Senate.FailureGovernmentHappiness);
			canChange = false;
		}
		return canChange;
	}

	private static void AddFailure(ref List<StaticString> failureFlags, StaticString flag)
	{
		// The list is created on the first failure, so callers may pass null and get a list only
		// when something failed. Each flag appears at most once.
		if (failureFlags == null)
		{
			failureFlags = new List<StaticString>();
		}
		if (!failureFlags.Contains(flag))
		{
			failureFlags.Add(flag);
		}
	}

	public Senate.ElectionResultCode IsElectionResultValid(ElectionResult electionResult)
	{
		if (electionResult == null || electionResult.Candidates == null)
		{
			return Senate.ElectionResultCode.NullCandidates;
		}
		// Entries are checked in order, and the first bad one decides the code.
		foreach (ElectionResult.CandidateData candidateData in electionResult.Candidates)
		{
			if (candidateData == null)
			{
				return Senate.ElectionResultCode.NullCandidateData;
			}
			if (candidateData.Politics == null)
			{
				return Senate.ElectionResultCode.NullPolitics;
			}
		}
		return Senate.ElectionResultCode.Valid;
	}

	/// <summary>
	/// Each politics elected gets a senator with the support its candidates gathered; the best supported
	/// becomes the main politics. Without overwrite, the support adds to the senators already seated.
	/// </summary>
	public void ParseElectionResult(ElectionResult electionResult, bool overwrite)
	{
		if (this.IsElectionResultValid(electionResult) != Senate.ElectionResultCode.Valid)
		{
			return;
		}
		// Overwrite detaches each seated senator as a child before emptying the list, so support
		// starts again from zero.
		if (overwrite)
		{
			foreach (Senator senator in this.Senators)
			{
				this.RemoveChild(senator);
			}
			this.Senators.Clear();
		}
		foreach (ElectionResult.CandidateData candidateData in electionResult.Candidates)
		{
			// Candidates of the same politics share one senator. Example: if A, B and C hold all
			// three seats, a later A candidate adds to A's support and a D candidate is dropped.
			Senator senator = this.Senators.Find(match => match.Politics == candidateData.Politics);
			if (senator == null)
			{
				if (this.Senators.Count >= Senate.MaxSenatorCount)
				{
					continue;
				}
				senator = new Senator(candidateData.Politics);
				this.Senators.Add(senator);
				this.AddChild(senator);
			}
			senator.Support += candidateData.Support;
		}
		// The main politics follows the highest support after this merge, and this can set
		// HasChangedMainPolitics.
		Senator primeSenator = this.PrimeSenator;
		if (primeSenator != null)
		{
			this.MainPolitics = primeSenator.Politics;
		}
	}

	/// <summary>
	/// Records the support of each senator for this turn, in the history of the election cycle.
	/// </summary>
	public void RecordPoliticalSupport(int turn)
	{
		PoliticalSupportHistoryRecord record = new PoliticalSupportHistoryRecord(turn);
		foreach (Senator senator in this.Senators)
		{
			record.SetSupport(senator.Politics.Name, senator.Support);
		}
		// The record is stored together with the senate's turns-between-elections property,
		// truncated to an int.
		this.PoliticalSupportHistory.AddRecord(record, (int)this.GetPropertyValue(SimulationProperties.Senate.TurnsBetweenElections));
	}

	public float GetPoliticsExperience(PoliticsDefinition politics)
	{
		float experience;
		if (politics != null && this.politicsExperience.TryGetValue(politics.Name, out experience))
		{
			return experience;
		}
		return 0f;
	}

	public void AddPoliticsExperience(PoliticsDefinition politics, float experience)
	{
		this.politicsExperience[politics.Name] = this.GetPoliticsExperience(politics) + experience;
	}

	/// <summary>
	/// The law is listed and attached before its effects reach the empire, and listeners are told
	/// last. This method does no duplicate check; CanActivateLaw holds that check.
	/// </summary>
	public void AddActiveLaw(ActiveLaw activeLaw)
	{
		this.ActiveLaws.Add(activeLaw);
		this.AddChild(activeLaw);
		this.ApplyLawEffects(activeLaw, true);
		this.NotifyActiveLawCollectionChanged(CollectionChangeAction.Add, activeLaw);
	}

	public bool RemoveActiveLaw(ActiveLaw activeLaw)
	{
		// A law not in the list returns false before any effect is removed or any event is raised.
		if (!this.ActiveLaws.Remove(activeLaw))
		{
			return false;
		}
		this.RemoveChild(activeLaw);
		this.ApplyLawEffects(activeLaw, false);
		this.NotifyActiveLawCollectionChanged(CollectionChangeAction.Remove, activeLaw);
		return true;
	}

	/// <summary>
	/// A law's effects are the empire's while the law is in force, as a technology's are once researched.
	/// </summary>
	private void ApplyLawEffects(ActiveLaw activeLaw, bool inForce)
	{
		if (this.Empire == null || activeLaw.LawDefinition == null)
		{
			return;
		}
		// Only effects that provide descriptors touch the empire. Their descriptors are added or
		// removed one by one, and the empire is refreshed once for the whole law.
		foreach (LawEffect lawEffect in activeLaw.LawDefinition.LawEffects)
		{
			IDescriptorEffectProvider descriptorEffectProvider = lawEffect as IDescriptorEffectProvider;
			if (descriptorEffectProvider == null)
			{
				continue;
			}
			foreach (SimulationDescriptor descriptor in descriptorEffectProvider.GetDescriptors())
			{
				if (inForce)
				{
					this.Empire.AddDescriptor(descriptor, true);
				}
				else
				{
					this.Empire.RemoveDescriptor(descriptor);
				}
			}
		}
		this.Empire.Refresh(true);
	}

	public void SetGovernment(ActiveGovernment government)
	{
		// HasChangedGovernment is set only when an old and a new government both exist and their
		// definitions differ. Setting the first government, or clearing it, does not count.
		if (this.Government != null && government != null && this.Government.Definition != government.Definition)
		{
			this.HasChangedGovernment = true;
		}
		// The old government's descriptors leave before the new ones arrive, so a descriptor both
		// share is removed and then added back rather than lost.
		this.ApplyGovernmentDescriptors(this.Government, false);
		this.Government = government;
		this.ApplyGovernmentDescriptors(this.Government, true);
		this.OnGovernmentChange();
	}

	/// <summary>
	/// While a government rules, its descriptors are the senate's (its tags) and the empire's (its effects).
	/// </summary>
	private void ApplyGovernmentDescriptors(ActiveGovernment government, bool inForce)
	{
		if (government == null || government.Definition == null)
		{
			return;
		}
		foreach (SimulationDescriptor descriptor in government.Definition.GetDescriptors())
		{
			if (inForce)
			{
				this.AddDescriptor(descriptor, false);
				this.Empire.AddDescriptor(descriptor, true);
			}
			else
			{
				this.RemoveDescriptor(descriptor);
				this.Empire.RemoveDescriptor(descriptor);
			}
		}
		this.Empire.Refresh(true);
	}

	/// <summary>
	/// A turn passes: the cooldown on government changes counts down, and so do an anarchy's turns;
	/// once they are over, the government that follows it starts. True when it did.
	/// </summary>
	public bool UpdateGovernment()
	{
		// The cooldown counts down on every call, whatever the government, and stops at zero.
		if (this.GovernmentChangeCooldown > 0)
		{
			this.GovernmentChangeCooldown--;
		}
		// The order matters: RemainingTurns is decremented only when it was positive, and the swap
		// happens on the call that brings it to 0. Example: with 2 turns left, the first call
		// leaves 1 and returns false; the second reaches 0 and, if a next definition is set,
		// starts it with 0 turns.
		if (this.Government == null || this.Government.RemainingTurns <= 0 || --this.Government.RemainingTurns > 0 || this.Government.NextGovernmentDefinition == null)
		{
			return false;
		}
		this.SetGovernment(new ActiveGovernment(this.Government.NextGovernmentDefinition, null, 0));
		return true;
	}

	/// <summary>
	/// A rebellion throws the senate into the anarchy of its government, coming back to the same one.
	/// </summary>
	public void ServerTriggerRebellion()
	{
		if (this.Government == null || this.Government.Definition == null)
		{
			return;
		}
		GovernmentDefinition current = this.Government.Definition;
		// An anarchy cannot fall into anarchy, and a government without an anarchy counterpart
		// ignores rebellions.
		if (current.Tags.Contains(GovernmentDefinition.Tag.Anarchy))
		{
			return;
		}
		GovernmentDefinition anarchy = current.AnarchyGovernmentDefinition;
		if (anarchy == null)
		{
			return;
		}
		// The duration is computed by the anarchy definition from this senate and the interrupted
		// government, then cast to int. The anarchy event goes out after the swap, and only when
		// an event service and an empire exist.
		this.SetGovernment(new ActiveGovernment(anarchy, current, (int)anarchy.ComputeDuration(this, current)));
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null && this.Empire != null)
		{
			eventService.Notify(new EventAnarchyStarted(this.Empire));
		}
	}

	public override void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
	{
		// The base call comes first and listeners are told second, so handlers see the descriptor
		// already on the object.
		base.AddDescriptor(descriptor, silent);
		if (this.DescriptorCollectionChanged != null)
		{
			this.DescriptorCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, descriptor));
		}
	}

	public override void RemoveDescriptor(SimulationDescriptor descriptor)
	{
		base.RemoveDescriptor(descriptor);
		if (this.DescriptorCollectionChanged != null)
		{
			this.DescriptorCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, descriptor));
		}
	}

	private void NotifyActiveLawCollectionChanged(CollectionChangeAction action, ActiveLaw activeLaw)
	{
		if (this.OnActiveLawCollectionChanged != null)
		{
			this.OnActiveLawCollectionChanged(this, new CollectionChangeEventArgs(action, activeLaw));
		}
	}

	private int numberOfNewlyActiveLawSlots;

	public int NumberOfNewlyActiveLawSlots
	{
		get
		{
			return this.numberOfNewlyActiveLawSlots;
		}
		set
		{
			this.SetNumberOfNewlyActiveLawSlots(value);
		}
	}

	public void SetNumberOfNewlyActiveLawSlots(int count)
	{
		// Setting the same count raises nothing; only a real change notifies
		// OnNumberOfNewlyActiveLawSlotsChanged.
		if (this.numberOfNewlyActiveLawSlots == count)
		{
			return;
		}
		this.numberOfNewlyActiveLawSlots = count;
		if (this.OnNumberOfNewlyActiveLawSlotsChanged != null)
		{
			this.OnNumberOfNewlyActiveLawSlotsChanged(this, EventArgs.Empty);
		}
	}

	protected virtual void OnGovernmentChange()
	{
		if (this.OnGovernmentChanged != null)
		{
			this.OnGovernmentChanged(this, new GovernmentChangeEventArgs(this));
		}
	}
}
