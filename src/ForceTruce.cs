/*
 * Models one force-truce proposal inside a war as a state machine: Ready, then Proposed, then
 * Accepted or Refused, then Finished. TryChangeState checks each move with IsTransitionValid,
 * stamps the proposal turn, and reports every change to the war repository, which raises its
 * state-changed event. TryApplyClientEffect carries out the current state's effect. Acceptance
 * puts every attacker–defender pair into truce, credits a war won to one side, starts the agreed
 * tributes and destroys the war. Refusal charges the target and starts the initiator group's
 * cooldown. Initiator and target are saved as empire indices and resolved again in LoadGame.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;


public class ForceTruce : ISerializable
{
	public enum State
	{
		Ready,
		Proposed,
		Accepted,
		Refused,
		Finished
	}

	/// <summary>
	/// Turns the target has to answer. The server's begin-turn check refuses automatically once the
	/// turn exceeds the proposal turn plus this value.
	/// </summary>
	public const int TurnsToAnswer = 1;

	/// <summary>
	/// Saved empire indices, -1 until read from a save. LoadGame turns them back into WarEmpire
	/// references.
	/// </summary>
	private int initiatorEmpireIndex = -1;

	private int targetEmpireIndex = -1;

	public ForceTruce(WarInstance warInstance, WarEmpire initiator, WarEmpire target)
	{
		this.WarInstance = warInstance;
		this.Initiator = initiator;
		this.Target = target;
		this.CurrentState = State.Ready;
	}

	/// <summary>
	/// Parameterless constructor for deserialization. The war and empires are filled in later by
	/// LoadGame.
	/// </summary>
	private ForceTruce()
	{
	}

	/// <summary>
	/// Game turn at which the truce entered Proposed, set by TryChangeState.
	/// </summary>
	public int TurnAtTheBeginningAtProposal { get; set; }

	public State CurrentState { get; private set; }

	public WarInstance WarInstance { get; private set; }

	public WarEmpire Initiator { get; private set; }

	public WarEmpire Target { get; private set; }

	public DiplomaticTribute[] DiplomaticTributes { get; set; }

	/// <summary>
	/// Allowed moves: Ready to Proposed; Proposed to Accepted, or to Refused only if the target
	/// empire can currently afford the refusal cost; Accepted or Refused to Finished. Finished is
	/// terminal, and every other move returns false.
	/// </summary>
	public bool IsTransitionValid(State newState)
	{
		switch (this.CurrentState)
		{
		case State.Ready:
			return newState == State.Proposed;
		case State.Proposed:
			return newState == State.Accepted || (newState == State.Refused && DepartmentOfTheTreasury.CanAffordForceTruceRefusalCost(this.Target.Empire));
		case State.Accepted:
		case State.Refused:
			return newState == State.Finished;
		case State.Finished:
			return false;
		default:
			throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Passing forced skips the validity check with no error logged. Every successful change is
	/// reported to the war repository, so listeners see each step, including the final move to
	/// Finished.
	/// </summary>
	public bool TryChangeState(State newState, bool forced = false)
	{
		if (!this.IsTransitionValid(newState) && !forced)
		{
			Game.LogError("Transition between state '{0}' and '{1}' is not valid.", new object[]
			{
				this.CurrentState,
				newState
			});
			return false;
		}
		// Only the move from Ready to Proposed records the turn; other changes keep the stored
		// value.
		if (this.CurrentState == State.Ready && newState == State.Proposed)
		{
			Cyrotor.Unity.Game.IGameService service = Services.GetService<Cyrotor.Unity.Game.IGameService>();
			Game.Assert(service != null && service.Game != null);
			this.TurnAtTheBeginningAtProposal = ((Game)service.Game).Turn;
		}
		this.CurrentState = newState;
		IDiplomaticWarRepositoryControl diplomaticWarRepositoryControl = Services.GetService<IDiplomaticWarRepositoryService>() as IDiplomaticWarRepositoryControl;
		Game.AssertNotNull(diplomaticWarRepositoryControl);
		diplomaticWarRepositoryControl.NotifyForceTruceStateChanged(this);
		return true;
	}

	/// <summary>
	/// Returns false for Ready and Finished, which have no client effect. The Accepted and Refused
	/// effects each end by changing state to Finished.
	/// </summary>
	public bool TryApplyClientEffect()
	{
		switch (this.CurrentState)
		{
		case State.Proposed:
			this.ClientPropose();
			return true;
		case State.Accepted:
			this.ClientAccept();
			return true;
		case State.Refused:
			this.ClientRefuse();
			return true;
		case State.Ready:
		case State.Finished:
			return false;
		default:
			throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Must run after deserialization and after the war's empires are loaded, since it resolves the
	/// saved indices through the war. A missing empire fails the assertion.
	/// </summary>
	public void LoadGame(Game game, WarInstance warInstance)
	{
		this.WarInstance = warInstance;
		this.Initiator = warInstance.GetWarEmpire(this.initiatorEmpireIndex);
		this.Target = warInstance.GetWarEmpire(this.targetEmpireIndex);
		Game.Assert(this.Initiator != null && this.Target != null);
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.TurnAtTheBeginningAtProposal = serializer.SerializeAttribute<int>("TurnAtTheBeginningAtProposal", this.TurnAtTheBeginningAtProposal);
		this.CurrentState = serializer.SerializeAttribute<State>("CurrentState", this.CurrentState);
		// When saving, this writes the live empire's index if resolved, otherwise the index kept
		// from loading. So saving before LoadGame keeps the same values.
		this.initiatorEmpireIndex = serializer.SerializeAttribute<int>("InitiatorEmpire", (this.Initiator == null) ? this.initiatorEmpireIndex : this.Initiator.EmpireIndex);
		this.targetEmpireIndex = serializer.SerializeAttribute<int>("TargetEmpire", (this.Target == null) ? this.targetEmpireIndex : this.Target.EmpireIndex);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.DiplomaticTributes = serializer.SerializeElement<DiplomaticTribute>("DiplomaticTributes", this.DiplomaticTributes, "DiplomaticTributes");
	}

	public void ClientPropose()
	{
	}

	/// <summary>
	/// Sets every attacker–defender pair to Truce in both directions.
	/// </summary>
	private void ClientAccept()
	{
		foreach (WarEmpire attackerWarEmpire in this.WarInstance.AttackerGroup)
		{
			DepartmentOfForeignAffairs attackerForeignAffairs = attackerWarEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(attackerForeignAffairs);
			foreach (WarEmpire defenderWarEmpire in this.WarInstance.DefenderGroup)
			{
				DepartmentOfForeignAffairs defenderForeignAffairs = defenderWarEmpire.Empire.GetAgency<DepartmentOfForeignAffairs>();
				Game.AssertNotNull(defenderForeignAffairs);
				attackerForeignAffairs.SetDiplomaticRelationState(defenderWarEmpire.Empire, DiplomaticRelationState.Names.Major.Truce, false, null);
				defenderForeignAffairs.SetDiplomaticRelationState(attackerWarEmpire.Empire, DiplomaticRelationState.Names.Major.Truce, false, null);
			}
		}
		// The group with the higher WarExhaust is taken as the winner, and a tie goes to the
		// defender group. Example: attacker 30 and defender 30 credits the defenders.
		WarGroup winnerWarGroup = null;
		if (this.WarInstance.AttackerGroup.WarExhaust > this.WarInstance.DefenderGroup.WarExhaust)
		{
			winnerWarGroup = this.WarInstance.AttackerGroup;
		}
		else
		{
			winnerWarGroup = this.WarInstance.DefenderGroup;
		}
		foreach (WarEmpire winnerWarEmpire in winnerWarGroup)
		{
			// WarsWon is raised by one over its current value, and the empire is refreshed so
			// derived properties pick it up.
			float warsWon = winnerWarEmpire.Empire.GetPropertyValue(SimulationProperties.Empire.WarsWon);
			winnerWarEmpire.Empire.SetPropertyBaseValue(SimulationProperties.Empire.WarsWon, warsWon + 1f);
			winnerWarEmpire.Empire.Refresh(false);
		}
		IDiplomaticTributeService tributeService = Services.GetService<IDiplomaticTributeService>();
		Game.AssertNotNull(tributeService);
		Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
		Game.AssertNotNull(gameService);
		// DiplomaticTributes must be set before acceptance. Each tribute is bound to the current
		// game and then started.
		for (int i = 0; i < this.DiplomaticTributes.Length; i++)
		{
			this.DiplomaticTributes[i].LoadGame((Game)gameService.Game);
			tributeService.StartNewDiplomaticTribute(this.DiplomaticTributes[i]);
		}
		IDiplomaticWarRepositoryService warRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		IDiplomaticWarRepositoryControl diplomaticWarRepositoryControl = (IDiplomaticWarRepositoryControl)warRepositoryService;
		// The war is unregistered and disposed before this truce is marked Finished.
		diplomaticWarRepositoryControl.DestroyWarInstance(this.WarInstance, true);
		this.TryChangeState(State.Finished, false);
	}

	/// <summary>
	/// Charges the target its refusal cost as a negative EmpireEmpirePoint transfer. If the
	/// transfer fails it is logged, and the refusal still proceeds.
	/// </summary>
	private void ClientRefuse()
	{
		Game.Assert(this.Target != null && this.Target.Empire != null);
		DepartmentOfTheTreasury agency = this.Target.Empire.GetAgency<DepartmentOfTheTreasury>();
		float forceTruceRefusalCost = DepartmentOfTheTreasury.GetForceTruceRefusalCost(this.Target.Empire);
		float transferAmount = -forceTruceRefusalCost;
		if (!agency.TryTransferResources(this.Target.Empire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, transferAmount))
		{
			Game.LogError("Cannot transfer {0:0.00} {1} on Empire#{2}", new object[]
			{
				transferAmount,
				DepartmentOfTheTreasury.Resources.EmpireEmpirePoint,
				this.Target.Empire.Index
			});
		}
		// The cooldown is set on the initiator's group.
		this.Initiator.WarGroup.SetForceTruceCooldown(this.Initiator);
		this.TryChangeState(State.Finished, false);
	}
}
