// Stand-in for the framework's view: raised when the active cursor changes.
namespace Cyrotor.Unity.View
{
	using System;

	public class CursorChangeEventArgs : EventArgs
	{
		public CursorChangeEventArgs(Cursor previousCursor, Cursor currentCursor)
		{
			this.PreviousCursor = previousCursor;
			this.CurrentCursor = currentCursor;
		}

		public Cursor PreviousCursor { get; private set; }

		public Cursor CurrentCursor { get; private set; }
	}
}
