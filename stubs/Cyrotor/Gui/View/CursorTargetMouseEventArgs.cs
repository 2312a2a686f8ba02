// Stand-in for the framework's view: a mouse button used on some cursor targets.
namespace Cyrotor.Unity.View
{
	using System;

	public class CursorTargetMouseEventArgs : EventArgs
	{
		public CursorTargetMouseEventArgs(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
			this.MouseButton = mouseButton;
			this.CursorTargets = cursorTargets;
		}

		public MouseButton MouseButton { get; private set; }

		public CursorTarget[] CursorTargets { get; private set; }
	}
}
