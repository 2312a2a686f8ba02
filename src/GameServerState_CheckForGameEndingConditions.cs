/*
 * Runs as a coroutine that the state machine advances on each Run call. It waits for orders to
 * settle, posts elimination orders for major empires that have no colonized star system and no
 * fleet, then asks the victory service for winners. Each batch of orders is followed by a wait
 * until no order is pending and every client has acknowledged the same serial. When the coroutine
 * ends, Run moves the server to nextStateType: Autosave, or DealWithGameEndingConditions once a
 * victory has been ordered and settled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Checks, once orders are settled, which empires are eliminated and whether the game ends; otherwise the next turn is saved and begins.
/// </summary>
public class GameServerState_CheckForGameEndingConditions : GameServerState<GameServerState_CheckForGameEndingConditions>
{
	private Coroutine coroutine;

	/// <summary>
	/// Set to Autosave in Begin and changed only at the very end of RunAsync, so an early exit or
	/// an exception leads to Autosave.
	/// </summary>
	private Type nextStateType;

	public GameServerState_CheckForGameEndingConditions(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.nextStateType = typeof(GameServerState_Autosave);
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), new EventHandler<CoroutineExceptionEventArgs>(this.Coroutine_Exception));
	}

	public override void Run()
	{
		base.Run();
		if (this.coroutine == null)
		{
			return;
		}
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.coroutine = null;
			base.GameServer.PostStateChange(this.nextStateType);
		}
	}

	/// <summary>
	/// The victory service says which empires meet a victory condition; their victory is ordered to
	/// every client and the game ends.
	/// </summary>
	private IEnumerator RunAsync()
	{
		// Empire state is read only once no order is queued and every client has acknowledged the
		// same latest order.
		while (base.GameServer.HasPendingOrders || !base.VerifyGameClientOrderProcessingSynchronization(false))
		{
			yield return null;
		}
		IVictoryManagementService victoryManagementService = Services.GetService<IVictoryManagementService>();
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
		if (victoryManagementService == null || playerControllerRepositoryControl == null)
		{
			// Without either service the coroutine ends at once, and nextStateType stays Autosave.
			yield break;
		}
		// Every order below is posted under the controller registered as "server".
		PlayerController serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
		// A major empire left with no colonized star system and no fleet is marked, then eliminated.
		List<int> eliminatedEmpireIndexes = new List<int>();
		foreach (MajorEmpire majorEmpire in base.GameServer.Game.EnumerableNonEliminatedMajorEmpires)
		{
			if (majorEmpire.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems.Count == 0 && majorEmpire.GetAgency<DepartmentOfDefense>().Fleets.Count == 0)
			{
				eliminatedEmpireIndexes.Add(majorEmpire.Index);
				serverPlayerController.PostOrder(new OrderMarkEmpireForElimination(majorEmpire.Index));
			}
		}
		// Eliminations are posted only after all the marks, so each doomed empire is marked before
		// any empire is eliminated.
		foreach (int eliminatedEmpireIndex in eliminatedEmpireIndexes)
		{
			serverPlayerController.PostOrder(new OrderEliminateEmpire(eliminatedEmpireIndex));
		}
		// This second wait lets the elimination orders settle, so the victory check runs after
		// they have been processed.
		while (base.GameServer.HasPendingOrders || !base.VerifyGameClientOrderProcessingSynchronization(false))
		{
			yield return null;
		}
		Dictionary<string, List<int>> victoriousEmpiresPerVictoryConditionName = new Dictionary<string, List<int>>();
		// The service fills the dictionary with each victory condition name and the empire indexes
		// that meet it; an empty dictionary means no victory this turn.
		victoryManagementService.ServerCheckForVictoryConditions(serverPlayerController, base.GameServer.Game.Turn, victoriousEmpiresPerVictoryConditionName);
		if (victoriousEmpiresPerVictoryConditionName.Count == 0)
		{
			yield break;
		}
		List<int> empireIndexes = new List<int>();
		List<StaticString> victoryTypes = new List<StaticString>();
		// Flattens the dictionary into two parallel arrays: for example {A:[1,2], B:[3]} gives
		// empires [1,2,3] and types [A,A,B], so an empire that meets two conditions appears twice.
		foreach (KeyValuePair<string, List<int>> victory in victoriousEmpiresPerVictoryConditionName)
		{
			foreach (int empireIndex in victory.Value)
			{
				empireIndexes.Add(empireIndex);
				victoryTypes.Add(victory.Key);
			}
		}
		serverPlayerController.PostOrder(new OrderAchieveVictory(empireIndexes.ToArray(), victoryTypes.ToArray()));
		victoryManagementService.ServerDiscardAllVictoryConditionsRaisedThisTurn();
		while (base.GameServer.HasPendingOrders || !base.VerifyGameClientOrderProcessingSynchronization(false))
		{
			yield return null;
		}
		// Reached only after the victory order has settled; an exception before this point leaves
		// Autosave as the next state.
		this.nextStateType = typeof(GameServerState_DealWithGameEndingConditions);
	}

	// On failure the state still moves on, so the turn loop never stalls.
	private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
	{
		Game.LogError("An exception was raised when executing {0}. Skipping to next state.", new object[]
		{
			this.GetType()
		});
		Game.LogException(e.Exception);
		this.coroutine = null;
		// Posts whatever nextStateType holds when the failure occurs.
		base.GameServer.PostStateChange(this.nextStateType);
	}
}
