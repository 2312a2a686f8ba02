// Stand-in for the framework's view: raised when the active cursor changes.
namespace Cyrotor.Unity.View
{
	using System;

	public class CursorChangeEventArgs : EventArgs
	{
		public CursorChangeEventArgs(Cursor lastCursor, Cursor currentCursor)
		{
			this.LastCursor = lastCursor;
			this.CurrentCursor = currentCursor;
		}

		public Cursor LastCursor { get; private set; }

		public Cursor CurrentCursor { get; private set; }
	}
}
