// Stand-in for the framework's view: the cursor target whose highlight or selection changed.
namespace Cyrotor.Unity.View
{
	using System;

	public class CursorTargetEventArgs : EventArgs
	{
		public CursorTargetEventArgs(CursorTarget cursorTarget)
		{
			this.CursorTarget = cursorTarget;
		}

		public CursorTarget CursorTarget { get; private set; }
	}
}
