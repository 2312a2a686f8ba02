// Stand-in for the Cyrotor framework: tells which step of its life a runtime reached.
using System;

namespace Cyrotor.Unity.Runtime
{
	public class RuntimeChangeEventArgs : EventArgs
	{
		public RuntimeChangeEventArgs(RuntimeChangeAction action, Runtime runtime)
		{
			this.Action = action;
			this.Runtime = runtime;
		}

		public RuntimeChangeAction Action { get; private set; }

		public Runtime Runtime { get; private set; }
	}
}
