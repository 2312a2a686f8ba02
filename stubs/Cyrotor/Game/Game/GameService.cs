// Stand-in for the framework's game service: keeps the current game and reports each change of it.
namespace Cyrotor.Unity.Game
{
	using System;

	public class GameService : IGameService
	{
		public event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

		public event EventHandler<GameChangeEventArgs> GameChange;

		public Game Game { get; private set; }

		public void ReleaseGame()
		{
			Game game = this.Game;
			if (game == null)
			{
				return;
			}

			this.OnGameChange(GameChangeAction.Releasing, game);
			this.Game = null;
			game.Dispose();
			this.OnGameChange(GameChangeAction.GameDisposed, null);
		}

		/// <summary>
		/// Makes the game current while it is being made (its entities reach it through the service)
		/// and reports it allocated; SetGame then reports it created.
		/// </summary>
		public void AllocateGame(Game game)
		{
			this.Game = game;
			this.OnGameChange(GameChangeAction.GameAllocated, game);
		}

		/// <summary>
		/// Makes the game current and reports its creation as complete.
		/// </summary>
		public void SetGame(Game game)
		{
			this.Game = game;
			game.HasBeenInitialized = true;
			this.OnGameChange(GameChangeAction.GameCreated, game);
			if (this.CreateGameComplete != null)
			{
				this.CreateGameComplete(this, new CreateGameCompleteEventArgs(null));
			}
		}

		/// <summary>
		/// Reports the load of the current game as ended.
		/// </summary>
		public void EndLoad(Game game)
		{
			this.OnGameChange(GameChangeAction.LoadEnd, game);
		}

		private void OnGameChange(GameChangeAction action, Game game)
		{
			if (this.GameChange != null)
			{
				this.GameChange(this, new GameChangeEventArgs(action, game));
			}
		}
	}
}
