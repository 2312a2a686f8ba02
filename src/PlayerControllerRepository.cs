using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

/// <summary>
/// The player controllers of the game: "server", which posts the server's own orders through the
/// game server, and one an empire (named after it), which posts through the game client.
/// </summary>
public class PlayerControllerRepository : GameAncillary, IPlayerControllerRepositoryControl
{
	public const string ServerId = "server";

	private readonly Dictionary<string, PlayerController> playerControllers = new Dictionary<string, PlayerController>();

	public event EventHandler<ActivePlayerControllerChangeEventArgs> ActivePlayerControllerChange;

	public PlayerController ActivePlayerController { get; private set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IPlayerControllerRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IPlayerControllerRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		this.playerControllers.Clear();
		ISessionService sessionService = Services.GetService<ISessionService>();
		Session session = (sessionService != null) ? sessionService.Session as Session : null;
		GameInterface gameServer = (session != null) ? session.GameServer as GameInterface : null;
		GameInterface gameClient = (session != null) ? session.GameClient as GameInterface : null;
		PlayerController serverPlayerController = new PlayerController(PlayerControllerRepository.ServerId, null);
		serverPlayerController.Bind(gameServer);
		this.playerControllers.Add(serverPlayerController.Id, serverPlayerController);
		foreach (Empire empire in game.Empires)
		{
			PlayerController playerController = new PlayerController(empire.Name.ToString(), empire);
			playerController.Bind(gameClient);
			this.playerControllers[playerController.Id] = playerController;
			// The empire posts its server-side orders through a server controller of its own (the server's
			// for that empire, which its server-side actions read the empire from), its own through its controller.
			PlayerController empireServerPlayerController = new PlayerController(PlayerControllerRepository.ServerId, empire);
			empireServerPlayerController.Bind(gameServer);
			empire.PlayerControllers.Server = empireServerPlayerController;
			empire.PlayerControllers.Client = playerController;
		}
	}

	public PlayerController GetPlayerControllerById(string id)
	{
		PlayerController playerController;
		return (id != null && this.playerControllers.TryGetValue(id, out playerController)) ? playerController : null;
	}

	public void SetActivePlayerController(PlayerController playerController)
	{
		if (this.ActivePlayerController == playerController)
		{
			return;
		}
		this.ActivePlayerController = playerController;
		if (this.ActivePlayerControllerChange != null)
		{
			this.ActivePlayerControllerChange(this, new ActivePlayerControllerChangeEventArgs(playerController));
		}
	}
}
