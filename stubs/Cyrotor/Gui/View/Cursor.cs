// Stand-in for the framework's view: a cursor mode activated by the cursor service; clicks and hovers are passed in by the caller, and a click on to the targets under the cursor.
namespace Cyrotor.Unity.View
{
	using UnityEngine;

	public class Cursor : MonoBehaviour
	{
		public event System.EventHandler<CursorTargetSelectionChangeEventArgs> SelectionChanged;

		public event System.EventHandler<CursorTargetMouseEventArgs> Click;

		public LayerMask LayerMask { get; set; }

		protected ICursorService CursorTargetService
		{
			get
			{
				return Cyrotor.Unity.Framework.Services.GetService<ICursorService>();
			}
		}

		public bool TraverseAll { get; set; }

		public bool Active { get; private set; }

		public virtual string UserInstructions
		{
			get
			{
				return string.Empty;
			}
		}

		public virtual bool HasUserInstructions
		{
			get
			{
				return false;
			}
		}

		public void Activate(bool activate, params object[] parameters)
		{
			this.Active = activate;
			this.enabled = activate;
			this.OnCursorActivate(activate, parameters);
		}

		public virtual bool ValidateHighlight(CursorTarget cursorTarget)
		{
			return cursorTarget != null && cursorTarget.ValidateHighlight();
		}

		public virtual bool ValidateSelection(CursorTarget cursorTarget)
		{
			return cursorTarget != null && cursorTarget.ValidateSelection();
		}

		public virtual void LateUpdate()
		{
		}

		protected virtual void Awake()
		{
		}

		protected virtual void OnCursorActivate(bool activate, params object[] parameters)
		{
		}

		protected virtual void OnCursorClick(MouseButton mouseButton)
		{
		}

		// A click reports the targets under the cursor, selects those that accept selection, then is passed to each target.
		protected virtual void OnCursorClick(MouseButton mouseButton, params CursorTarget[] cursorTargets)
		{
			if (this.Click != null)
			{
				this.Click(this, new CursorTargetMouseEventArgs(mouseButton, cursorTargets));
			}
			System.Collections.Generic.List<CursorTarget> selected = new System.Collections.Generic.List<CursorTarget>();
			if (cursorTargets != null)
			{
				foreach (CursorTarget cursorTarget in cursorTargets)
				{
					if (this.ValidateSelection(cursorTarget))
					{
						selected.Add(cursorTarget);
					}
				}
			}
			this.ReportSelection(cursorTargets, selected);
			if (cursorTargets != null)
			{
				foreach (CursorTarget cursorTarget in cursorTargets)
				{
					if (cursorTarget != null)
					{
						cursorTarget.OnCursorClick(mouseButton);
					}
				}
			}
		}

		internal void ReportSelection(CursorTarget[] cursorTargets, System.Collections.Generic.List<CursorTarget> selected)
		{
			if (this.SelectionChanged != null)
			{
				this.SelectionChanged(this, new CursorTargetSelectionChangeEventArgs(cursorTargets, selected));
			}
		}

		protected virtual void OnCursorDown(MouseButton mouseButton, params CursorTarget[] cursorTargets)
		{
		}

		protected virtual void OnCursorUp(MouseButton mouseButton, params CursorTarget[] cursorTargets)
		{
		}

		protected virtual void OnCursorEnter(params CursorTarget[] cursorTargets)
		{
		}

		protected virtual void OnCursorExit(params CursorTarget[] cursorTargets)
		{
		}
	}
}
