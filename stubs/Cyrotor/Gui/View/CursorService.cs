// Stand-in for the framework's view: keeps one cursor of each type on a holder object, switches between them and tracks the selection, which it reports to the active cursor.
namespace Cyrotor.Unity.View
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class CursorService : ICursorService
	{
		private readonly Dictionary<Type, Cursor> cursors = new Dictionary<Type, Cursor>();
		private readonly List<StaticString> keys = new List<StaticString>();
		private readonly List<CursorTarget> selectedTargets = new List<CursorTarget>();
		private GameObject holder;

		public event EventHandler<CursorChangeEventArgs> CursorChanged;

		public Cursor CurrentCursor { get; private set; }

		// The scene object the cursors' holder goes under, so that the engine runs the active cursor's frames.
		public Transform Parent { get; set; }

		public CursorTarget SelectedTarget
		{
			get
			{
				return this.selectedTargets.Count > 0 ? this.selectedTargets[0] : null;
			}
		}

		public IList<StaticString> Keys
		{
			get
			{
				return this.keys;
			}
		}

		public void ChangeCursor(Type cursorType, params object[] parameters)
		{
			if (cursorType == null || !typeof(Cursor).IsAssignableFrom(cursorType))
			{
				return;
			}

			Cursor cursor;
			if (!this.cursors.TryGetValue(cursorType, out cursor))
			{
				if (this.holder == null)
				{
					this.holder = new GameObject("Cursors");
					this.holder.transform.parent = this.Parent;
				}

				cursor = (Cursor)this.holder.AddComponent(cursorType);
				this.cursors[cursorType] = cursor;
			}

			Cursor previous = this.CurrentCursor;
			if (previous != null && previous != cursor)
			{
				previous.Activate(false);
			}

			this.CurrentCursor = cursor;
			cursor.Activate(true, parameters);
			if (this.CursorChanged != null)
			{
				this.CursorChanged(this, new CursorChangeEventArgs(previous, cursor));
			}

			// A cursor taking over is told of the selection it acts on.
			this.ReportSelection();
		}

		public void Select(CursorTarget cursorTarget)
		{
			this.SelectMultiple(cursorTarget == null ? new CursorTarget[0] : new CursorTarget[] { cursorTarget });
		}

		// Drops the target from the selection without telling its listeners.
		public void UnselectSilent(CursorTarget cursorTarget)
		{
			if (cursorTarget == null)
			{
				return;
			}
			cursorTarget.SetSelectedSilent(false);
			this.selectedTargets.Remove(cursorTarget);
		}

		// The targets become the selection, and the active cursor is told of it.
		public void SelectMultiple(CursorTarget[] cursorTargets)
		{
			List<CursorTarget> selected = new List<CursorTarget>();
			if (cursorTargets != null)
			{
				selected.AddRange(Array.FindAll(cursorTargets, cursorTarget => cursorTarget != null));
			}

			foreach (CursorTarget previous in this.selectedTargets.ToArray())
			{
				if (!selected.Contains(previous))
				{
					previous.Selected = false;
				}
			}

			this.selectedTargets.Clear();
			this.selectedTargets.AddRange(selected);
			foreach (CursorTarget cursorTarget in selected)
			{
				cursorTarget.Selected = true;
			}

			this.ReportSelection();
		}

		// A view level leaving puts its cursor away; the listeners hear of the next level's cursor.
		public void ResetCursorToNull()
		{
			if (this.CurrentCursor != null)
			{
				this.CurrentCursor.Activate(false);
			}

			this.CurrentCursor = null;
		}

		private void ReportSelection()
		{
			if (this.CurrentCursor != null)
			{
				CursorTarget[] selected = this.selectedTargets.ToArray();
				this.CurrentCursor.ReportSelection(selected, new List<CursorTarget>(selected));
			}
		}

		public void AddKey(StaticString key)
		{
			if (!this.keys.Contains(key))
			{
				this.keys.Add(key);
			}
		}

		public void RemoveKey(StaticString key)
		{
			this.keys.Remove(key);
		}
	}
}
