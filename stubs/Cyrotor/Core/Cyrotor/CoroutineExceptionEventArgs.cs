// Stand-in for the framework's CoroutineExceptionEventArgs: the exception that stopped a coroutine.
using System;

namespace Cyrotor
{
	public class CoroutineExceptionEventArgs : EventArgs
	{
		public CoroutineExceptionEventArgs(Exception exception)
		{
			this.Exception = exception;
		}

		public Exception Exception { get; private set; }
	}
}
