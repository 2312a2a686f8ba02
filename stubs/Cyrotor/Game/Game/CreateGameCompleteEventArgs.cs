// Stand-in for the framework's end-of-game-creation notification (with the exception that stopped it, if any).
namespace Cyrotor.Unity.Game
{
	using System;

	public class CreateGameCompleteEventArgs : EventArgs
	{
		public CreateGameCompleteEventArgs(Exception exception)
		{
			this.Exception = exception;
		}

		public Exception Exception { get; private set; }
	}
}
