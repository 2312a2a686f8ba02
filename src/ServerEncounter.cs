using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Server side driver of one encounter: a state machine from setup to report, posting the orders
/// that move the shared Encounter along.
/// </summary>
public class ServerEncounter : IDisposable
{
	public static readonly StaticString encounterSequenceName = "EncounterSequenceDefault";

	private FiniteStateMachine finiteStateMachine;
	private bool disposed;

	public ServerEncounter(GameEntityGUID encounterGUID)
	{
		this.EncounterGUID = encounterGUID;
		this.finiteStateMachine = new FiniteStateMachine();
		this.finiteStateMachine.RegisterInitialState(new ServerEncounterState_Setup(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_WaitForContendersState(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_LoadBattle(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_StartBattlePhase(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_RunBattlePhase(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_RunSimpleBattle(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_Report(this));
		this.finiteStateMachine.RegisterState(new ServerEncounterState_ReportValidated(this));
		this.finiteStateMachine.PostStateChange(typeof(ServerEncounterState_Setup));
	}

	public GameEntityGUID EncounterGUID { get; private set; }

	public float SpeedScaleFactor { get; set; }

	/// <summary>
	/// Set when the battle is loaded; walks the phases of the encounter sequence.
	/// </summary>
	public ServerEncounter.PhaseController EncounterController { get; set; }

	/// <summary>
	/// The battle run on the server once the encounter is loaded.
	/// </summary>
	public BattleSimulation BattleSimulation { get; set; }

	public bool HasError { get; private set; }

	public FiniteState CurrentState
	{
		get
		{
			return (this.finiteStateMachine != null) ? this.finiteStateMachine.CurrentState : null;
		}
	}

	public Encounter GetEncounter()
	{
		IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
		Encounter encounter = null;
		if (service == null || !service.TryGetValue(this.EncounterGUID, out encounter))
		{
			return null;
		}

		return encounter;
	}

	/// <summary>
	/// A number that is the same on every run for this encounter, used to seed its random draws.
	/// </summary>
	public int GetEncounterId()
	{
		return this.EncounterGUID.GetHashCode();
	}

	public void PostStateChange(Type stateType, params object[] parameters)
	{
		if (this.finiteStateMachine == null)
		{
			return;
		}

		this.finiteStateMachine.PostStateChange(stateType, parameters);
	}

	public void PostOrder(Cyrotor.Unity.Game.Orders.Order order, bool catchError = true)
	{
		IPlayerControllerRepositoryControl repositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
		if (repositoryControl == null)
		{
			Diagnostics.LogError("ServerEncounter#{0}: no player controller repository to post {1}.", new object[]
			{
				this.EncounterGUID,
				order
			});
			return;
		}

		PlayerController playerController = repositoryControl.GetPlayerControllerById("server");
		if (!catchError)
		{
			playerController.PostOrder(order);
			return;
		}

		Ticket ticket;
		playerController.PostOrder(order, out ticket, this.OnOrderTicketRaised);
	}

	public void RaiseError()
	{
		this.RaiseError("An error was raised while running the encounter.");
	}

	/// <summary>
	/// Aborts the encounter: the error is logged once and the encounter is destroyed.
	/// </summary>
	public void RaiseError(string message)
	{
		Diagnostics.LogError("ServerEncounter#{0} in {1}: {2}", new object[]
		{
			this.EncounterGUID,
			this.CurrentState,
			message
		});
		if (this.HasError)
		{
			return;
		}

		this.HasError = true;
		this.PostOrder(new OrderDestroyEncounter(this.EncounterGUID));
	}

	public void Update()
	{
		if (this.disposed || this.HasError || this.finiteStateMachine == null)
		{
			return;
		}

		this.finiteStateMachine.Update();
	}

	public void Dispose()
	{
		if (this.disposed)
		{
			return;
		}

		if (this.finiteStateMachine != null)
		{
			this.finiteStateMachine.Clear();
			this.finiteStateMachine = null;
		}

		this.EncounterController = null;
		this.disposed = true;
	}

	private void OnOrderTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result != PostOrderResponse.Processed)
		{
			Diagnostics.LogError("ServerEncounter#{0}: an order was refused ({1}).", new object[]
			{
				this.EncounterGUID,
				e.Result
			});
		}
	}

	/// <summary>
	/// Counts the battle phases of the encounter: each start moves to the next one until none is left.
	/// </summary>
	public class PhaseController
	{
		public PhaseController(int phaseCount)
		{
			this.PhaseCount = phaseCount;
			this.PhaseIndex = -1;
		}

		public int PhaseCount { get; private set; }

		public int PhaseIndex { get; private set; }

		public bool StartEncounterNextPhase()
		{
			if (this.PhaseIndex + 1 >= this.PhaseCount)
			{
				return false;
			}

			this.PhaseIndex++;
			return true;
		}
	}
}
