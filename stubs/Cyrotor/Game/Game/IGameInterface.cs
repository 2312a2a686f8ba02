// Stand-in for the framework's game interface contract: the side (server or client) that runs the game states.
namespace Cyrotor.Unity.Game
{
	using System;
	using Cyrotor.Unity.Framework;

	public interface IGameInterface : IDisposable
	{
		event EventHandler<FiniteStateChangeEventArgs> StateChange;
	}
}
