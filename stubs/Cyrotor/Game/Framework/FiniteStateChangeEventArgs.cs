// Stand-in for the framework's state machine transition notification.
namespace Cyrotor.Unity.Framework
{
	using System;

	public class FiniteStateChangeEventArgs : EventArgs
	{
		public FiniteStateChangeEventArgs(FiniteStateChangeAction action, FiniteState state)
		{
			this.Action = action;
			this.State = state;
		}

		public FiniteStateChangeAction Action { get; private set; }

		public FiniteState State { get; private set; }
	}
}
