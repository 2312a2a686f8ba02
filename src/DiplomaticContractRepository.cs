/*
 * Holds contracts in a dictionary keyed by GUID and, once bound, serves them as
 * IDiplomaticContractRepositoryService. Register adds a contract and raises
 * DiplomaticContractRepositoryChange. SetDiplomaticContractState writes the state and the selected
 * option, raises DiplomaticContractStateChange with the previous state, then notifies both empires
 * through the event service. Lookups by empire pair scan every contract through Find, and
 * Releasing disposes all contracts before emptying the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The diplomatic contracts between empires, found by GUID or by the empires that propose and
/// receive them. The order processors register the contracts and change their state through it.
/// </summary>
public class DiplomaticContractRepository : GameAncillary, IDiplomaticContractRepositoryService, IDiplomaticContractRepositoryControl
{
	private readonly Dictionary<GameEntityGUID, DiplomaticContract> diplomaticContracts = new Dictionary<GameEntityGUID, DiplomaticContract>();

	public event EventHandler<DiplomaticContractRepositoryChangeEventArgs> DiplomaticContractRepositoryChange;

	public event EventHandler<DiplomaticContractStateChangeEventArgs> DiplomaticContractStateChange;

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		// The base bindings finish before this service is added; UnbindServices removes it in the
		// reverse order, before the base unbinding.
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IDiplomaticContractRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IDiplomaticContractRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public void Register(DiplomaticContract diplomaticContract)
	{
		if (diplomaticContract == null)
		{
			throw new ArgumentNullException("diplomaticContract");
		}
		// A duplicate GUID is only logged: the stored contract stays, and no change event is
		// raised.
		if (this.diplomaticContracts.ContainsKey(diplomaticContract.GUID))
		{
			global::Game.LogWarning("The diplomatic contract {0} is already registered.", new object[]
			{
				diplomaticContract.GUID
			});
			return;
		}
		this.diplomaticContracts.Add(diplomaticContract.GUID, diplomaticContract);
		if (this.DiplomaticContractRepositoryChange != null)
		{
			this.DiplomaticContractRepositoryChange(this, new DiplomaticContractRepositoryChangeEventArgs(CollectionChangeAction.Add, diplomaticContract));
		}
	}

	// The preprocessors have already checked the transition; each empire of the contract is told
	// through the event service, so its notifications and quests see the change.
	public void SetDiplomaticContractState(DiplomaticContract diplomaticContract, DiplomaticContractState newState, int optionIndex)
	{
		if (diplomaticContract == null)
		{
			throw new ArgumentNullException("diplomaticContract");
		}
		// The old state is read before it is overwritten, so both the local event and the game
		// events can carry it.
		DiplomaticContractState previousState = diplomaticContract.State;
		// The option index is written for every new state, not only for Signed.
		diplomaticContract.SelectedOptionIndex = optionIndex;
		diplomaticContract.State = newState;
		if (this.DiplomaticContractStateChange != null)
		{
			this.DiplomaticContractStateChange(this, new DiplomaticContractStateChangeEventArgs(diplomaticContract, previousState));
		}
		// Without an event service only the local event fires; otherwise each of the two empires
		// receives its own event.
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventDiplomaticContractStateChange(diplomaticContract.EmpireWhichProposes, diplomaticContract, previousState));
			eventService.Notify(new EventDiplomaticContractStateChange(diplomaticContract.EmpireWhichReceives, diplomaticContract, previousState));
		}
	}

	public bool TryGetValue(GameEntityGUID guid, out DiplomaticContract diplomaticContract)
	{
		return this.diplomaticContracts.TryGetValue(guid, out diplomaticContract);
	}

	public bool TryGetProposedDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract)
	{
		// Direction matters: a contract that the receiver proposed to the proposer is not found.
		diplomaticContract = this.Find(empireWhichProposes, empireWhichReceives, (DiplomaticContract contract) => contract.State == DiplomaticContractState.Proposed);
		return diplomaticContract != null;
	}

	// A contract is active while it is still being negotiated or answered; once signed, refused
	// or ignored, a new contract between the same empires may start.
	public bool TryGetActiveDiplomaticContract(Empire empireWhichProposes, Empire empireWhichReceives, out DiplomaticContract diplomaticContract)
	{
		// A contract in AllianceReview counts as active too. As with proposed contracts, the
		// empire order must match.
		diplomaticContract = this.Find(empireWhichProposes, empireWhichReceives, (DiplomaticContract contract) => contract.State == DiplomaticContractState.Negotiation || contract.State == DiplomaticContractState.Proposed || contract.State == DiplomaticContractState.AllianceReview);
		return diplomaticContract != null;
	}

	protected override void Releasing()
	{
		// Each contract is disposed, which clears its options and listeners, before the dictionary
		// is emptied and the base class releases.
		foreach (DiplomaticContract diplomaticContract in this.diplomaticContracts.Values)
		{
			diplomaticContract.Dispose();
		}
		this.diplomaticContracts.Clear();
		base.Releasing();
	}

	private DiplomaticContract Find(Empire empireWhichProposes, Empire empireWhichReceives, Func<DiplomaticContract, bool> match)
	{
		// Linear scan over all contracts. If several match, which one comes first depends on the
		// dictionary's enumeration order, which is not specified.
		foreach (DiplomaticContract diplomaticContract in this.diplomaticContracts.Values)
		{
			if (diplomaticContract.EmpireWhichProposes == empireWhichProposes && diplomaticContract.EmpireWhichReceives == empireWhichReceives && match(diplomaticContract))
			{
				return diplomaticContract;
			}
		}
		return null;
	}
}
