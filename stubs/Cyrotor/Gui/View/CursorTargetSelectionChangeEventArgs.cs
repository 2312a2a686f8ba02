// Stand-in for the framework's view: the cursor targets under a selection and those that got selected.
namespace Cyrotor.Unity.View
{
	using System;
	using System.Collections.Generic;

	public class CursorTargetSelectionChangeEventArgs : EventArgs
	{
		public CursorTargetSelectionChangeEventArgs(CursorTarget[] cursorTargets, List<CursorTarget> selectedCursorTargets)
		{
			this.CursorTargets = cursorTargets;
			this.SelectedCursorTargets = selectedCursorTargets;
		}

		public CursorTarget[] CursorTargets { get; private set; }

		public List<CursorTarget> SelectedCursorTargets { get; private set; }
	}
}
