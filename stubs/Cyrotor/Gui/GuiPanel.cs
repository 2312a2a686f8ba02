// Stand-in for the framework's GUI: a panel inside a window, with show/hide steps and a dirty flag; nothing is drawn.
using System.Collections;

public class GuiPanel : GuiBehaviour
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

	public virtual void Load()
	{
		this.Loaded = true;
	}

	public virtual void Unload()
	{
		this.Loaded = false;
	}

	public virtual void Show(bool instant = false)
	{
		this.Showing = true;
		this.AgeTransform.Visible = true;
		this.OnBeginShow(instant);
		this.Shown = true;
		this.RefreshNow();
		this.Showing = false;
		this.OnEndShow();
	}

	public virtual void Hide(bool instant = false)
	{
		this.Hiding = true;
		this.OnBeginHide(instant);
		this.Shown = false;
		this.AgeTransform.Visible = false;
		this.Hiding = false;
		this.OnEndHide();
	}

	public void RefreshNow()
	{
		this.protectedDirty = false;
		this.Refresh();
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
