// Stand-in for the framework's game life-cycle notification.
namespace Cyrotor.Unity.Game
{
	using System;

	public class GameChangeEventArgs : EventArgs
	{
		public GameChangeEventArgs(GameChangeAction action, Game game)
		{
			this.Action = action;
			this.Game = game;
		}

		public GameChangeAction Action { get; private set; }

		public Game Game { get; private set; }
	}
}
