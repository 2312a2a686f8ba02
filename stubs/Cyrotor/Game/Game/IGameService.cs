// Stand-in for the framework's game service: the current game and its life-cycle changes.
namespace Cyrotor.Unity.Game
{
	using System;
	using Cyrotor.Unity.Framework;

	public interface IGameService : IService
	{
		event EventHandler<CreateGameCompleteEventArgs> CreateGameComplete;

		event EventHandler<GameChangeEventArgs> GameChange;

		Game Game { get; }

		void ReleaseGame();
	}
}
