// Stand-in for the framework's entity repository change notification.
namespace Cyrotor.Unity.Game
{
	using System;

	public class GameEntityRepositoryChangeEventArgs : EventArgs
	{
		public GameEntityRepositoryChangeEventArgs(GameEntityRepositoryChangeAction action, GameEntityGUID guid)
		{
			this.Action = action;
			this.GUID = guid;
		}

		public GameEntityRepositoryChangeAction Action { get; private set; }

		public GameEntityGUID GUID { get; private set; }

		public GameEntityGUID GameEntityGuid
		{
			get
			{
				return this.GUID;
			}
		}
	}
}
