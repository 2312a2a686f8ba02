using System;

/// <summary>
/// A label of the galaxy view; it tells its listeners when it is unbound.
/// </summary>
public class BaseLabel : GuiPanel
{
	public event Action<BaseLabel> LabelUnbound;

	public virtual void Unbind()
	{
		if (this.LabelUnbound != null)
		{
			this.LabelUnbound(this);
		}
	}
}
