// Stand-in for the framework's GUI: a window with load, show/hide and refresh steps run in order; nothing is drawn.
namespace Cyrotor.Unity.Gui
{
	using System.Collections;
	using UnityEngine;

	public class GuiWindow : GuiBehaviour
	{
		protected bool protectedDirty;

		public virtual bool Dirty
		{
			get
			{
				return this.protectedDirty;
			}
			set
			{
				this.protectedDirty = value;
			}
		}

		public bool Loaded { get; private set; }

		public bool Shown { get; private set; }

		public bool Showing { get; private set; }

		public bool Hiding { get; private set; }

		public bool GameReady { get; private set; }

		public bool Visible
		{
			get
			{
				return this.AgeTransform.Visible;
			}
			set
			{
				this.AgeTransform.Visible = value;
			}
		}

		// Runs a load step to its end, stepping into nested enumerators: nothing waits here, so a step
		// still waiting (for a service never registered) after many frames' worth of tries is dropped.
		public static void RunToEnd(IEnumerator routine)
		{
			if (routine == null)
			{
				return;
			}

			int waits = 0;
			while (routine.MoveNext())
			{
				IEnumerator nested = routine.Current as IEnumerator;
				if (nested != null)
				{
					GuiWindow.RunToEnd(nested);
				}
				else if (++waits > 1000)
				{
					Cyrotor.Diagnostics.LogWarning("A GUI load step still waits after 1000 tries: {0}", routine.GetType().Name);
					return;
				}
			}
		}

		public void LoadWindow()
		{
			if (!this.Loaded)
			{
				GuiWindow.RunToEnd(this.Load());
				this.Loaded = true;
			}
		}

		public void UnloadWindow()
		{
			if (this.Loaded)
			{
				this.Unload();
				this.Loaded = false;
			}
		}

		public void GameCreated()
		{
			GuiWindow.RunToEnd(this.OnGameCreated());
			this.GameReady = true;
		}

		public void GameReleasing()
		{
			this.GameReady = false;
			this.OnGameReleasing();
		}

		public virtual void Show(bool instant = false)
		{
			this.LoadWindow();
			this.Showing = true;
			this.AgeTransform.Visible = true;
			this.Hiding = false;
			this.Shown = true;
			this.OnBeginShow(instant);
			this.Showing = false;
			if (this.Hiding)
			{
				// Hidden by its own show step (a screen with nothing to show).
				this.Hiding = false;
				return;
			}

			this.OnEndShow();
		}

		public virtual void Hide(bool instant = false)
		{
			this.Hiding = true;
			this.OnBeginHide(instant);
			this.Shown = false;
			this.AgeTransform.Visible = false;
			this.Hiding = this.Showing;
			this.OnEndHide();
		}

		public virtual bool HandleInput(StaticString inputAction)
		{
			return false;
		}

		public void RefreshNow()
		{
			this.protectedDirty = false;
			this.Refresh();
		}

		protected virtual IEnumerator Load()
		{
			yield break;
		}

		protected virtual void Unload()
		{
		}

		protected virtual IEnumerator OnGameCreated()
		{
			yield break;
		}

		protected virtual void OnGameReleasing()
		{
		}

		protected virtual void Refresh()
		{
		}

		protected virtual void OnBeginShow(bool instant)
		{
		}

		protected virtual void OnEndShow()
		{
		}

		protected virtual void OnBeginHide(bool instant)
		{
		}

		protected virtual void OnEndHide()
		{
		}

		protected virtual void SpecificUpdate()
		{
		}

		protected virtual void Update()
		{
			if (this.Shown)
			{
				if (this.protectedDirty)
				{
					this.RefreshNow();
				}

				this.SpecificUpdate();
			}
		}
	}
}
