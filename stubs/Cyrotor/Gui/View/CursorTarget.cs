// Stand-in for the framework's view: an object the cursor can highlight and select; the state is kept in memory.
namespace Cyrotor.Unity.View
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class CursorTarget : MonoBehaviour, IComparable
	{
		private readonly List<StaticString> mouseKeysAdded = new List<StaticString>();
		private bool highlighted;
		private bool selected;

		public event EventHandler<CursorTargetEventArgs> HighlightChanged;

		public event EventHandler<CursorTargetEventArgs> SelectionChanged;

		public bool Highlighted
		{
			get
			{
				return this.highlighted;
			}
			set
			{
				if (this.highlighted != value)
				{
					bool previous = this.highlighted;
					this.highlighted = value;
					this.OnHighlightChanged(previous, value);
					if (this.HighlightChanged != null)
					{
						this.HighlightChanged(this, new CursorTargetEventArgs(this));
					}
				}
			}
		}

		public void SetSelectedSilent(bool selected)
		{
			this.selected = selected;
		}

		public bool Selected
		{
			get
			{
				return this.selected;
			}
			set
			{
				if (this.selected != value)
				{
					bool previous = this.selected;
					this.selected = value;
					this.OnSelectionChanged(previous, value);
					if (this.SelectionChanged != null)
					{
						this.SelectionChanged(this, new CursorTargetEventArgs(this));
					}
				}
			}
		}

		public IEnumerable<StaticString> MouseKeys
		{
			get
			{
				return this.mouseKeysAdded;
			}
		}

		public virtual bool ValidateHighlight()
		{
			return true;
		}

		public virtual bool ValidateSelection()
		{
			return true;
		}

		public virtual void Release()
		{
			this.highlighted = false;
			this.selected = false;
		}

		public virtual int CompareTo(object obj)
		{
			return 0;
		}

		protected virtual void Awake()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
		{
		}

		protected virtual void OnSelectionChanged(bool previouslySelected, bool selected)
		{
		}

		protected internal virtual void OnCursorClick(MouseButton mouseButton)
		{
		}

		protected void AddMouseKey(StaticString mouseKey)
		{
			if (mouseKey != null && !this.mouseKeysAdded.Contains(mouseKey))
			{
				this.mouseKeysAdded.Add(mouseKey);
			}
		}

		protected void RemoveMouseKeyAdded()
		{
			this.mouseKeysAdded.Clear();
		}
	}
}
