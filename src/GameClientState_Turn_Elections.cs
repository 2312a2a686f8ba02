using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Elections of the turn; reports them finished once run.
/// </summary>
public class GameClientState_Turn_Elections : GameClientState<GameClientState_Turn_Elections>
{
	private Coroutine coroutine;

	public GameClientState_Turn_Elections(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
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
			base.GameClient.PostStateChange(typeof(GameClientState_Turn_ElectionsFinished));
		}
	}

	/// <summary>
	/// The election of the empire played here is interactive: the player goes through the election
	/// window. The other major empires hold theirs headless for the AI, with the queued or the default
	/// action.
	/// </summary>
	private IEnumerator RunAsync()
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		PlayerController playerController = (playerControllerRepositoryService != null) ? playerControllerRepositoryService.ActivePlayerController : null;
		Empire playerEmpire = (playerController != null) ? playerController.Empire : null;
		foreach (Empire empire in base.GameClient.Game.Empires)
		{
			DepartmentOfDomesticAffairs departmentOfDomesticAffairs = (empire is MajorEmpire) ? empire.GetAgency<DepartmentOfDomesticAffairs>() : null;
			if (departmentOfDomesticAffairs == null || empire.PlayerControllers.Client == null)
			{
				continue;
			}
			Election election = departmentOfDomesticAffairs.Election;
			election.SetPlayerController(empire.PlayerControllers.Client);
			election.SetElectionProcesses(new CouncilElectionProcess(), new SenateElectionProcess());
			election.ChangeMode((empire == playerEmpire) ? Election.ElectionMode.Interactive : Election.ElectionMode.HeadlessAI);
			yield return election.Run();
		}
	}

	// A failing pass is logged and the state still moves on, so the turn never stalls on it.
	private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
	{
		Game.LogError("An exception was raised when executing {0}.", new object[]
		{
			this.GetType()
		});
		Game.LogException(e.Exception);
	}
}
