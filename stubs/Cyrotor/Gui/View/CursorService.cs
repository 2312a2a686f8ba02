// Stand-in for the framework's view: keeps one cursor of each type on a holder object, switches between them and tracks the selection.
namespace Cyrotor.Unity.View
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class CursorService : ICursorService
	{
		private readonly Dictionary<Type, Cursor> cursors = new Dictionary<Type, Cursor>();
		private readonly List<StaticString> keys = new List<StaticString>();
		private GameObject holder;

		public event EventHandler<CursorChangeEventArgs> CursorChanged;

		public Cursor CurrentCursor { get; private set; }

		public CursorTarget SelectedTarget { get; private set; }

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
		}

		public void Select(CursorTarget cursorTarget)
		{
			if (this.SelectedTarget != null && this.SelectedTarget != cursorTarget)
			{
				this.SelectedTarget.Selected = false;
			}

			this.SelectedTarget = cursorTarget;
			if (cursorTarget != null)
			{
				cursorTarget.Selected = true;
			}
		}

		// Drops the target from the selection without telling its listeners.
		public void UnselectSilent(CursorTarget cursorTarget)
		{
			if (cursorTarget == null)
			{
				return;
			}
			cursorTarget.SetSelectedSilent(false);
			if (this.SelectedTarget == cursorTarget)
			{
				this.SelectedTarget = null;
			}
		}

		public void SelectMultiple(CursorTarget[] cursorTargets)
		{
			this.Select(null);
			if (cursorTargets != null)
			{
				foreach (CursorTarget cursorTarget in cursorTargets)
				{
					if (cursorTarget != null)
					{
						cursorTarget.Selected = true;
					}
				}
			}
		}

		public void ResetCursorToNull()
		{
			if (this.CurrentCursor != null)
			{
				this.CurrentCursor.Activate(false);
			}

			Cursor previous = this.CurrentCursor;
			this.CurrentCursor = null;
			if (previous != null && this.CursorChanged != null)
			{
				this.CursorChanged(this, new CursorChangeEventArgs(previous, null));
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
