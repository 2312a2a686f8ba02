using System;

public class VisibilityRefreshedEventArgs : EventArgs
{
	public VisibilityRefreshedEventArgs(Empire empire)
	{
		this.Empire = empire;
	}

	/// <summary>
	/// The empire whose vision was refreshed.
	/// </summary>
	public Empire Empire { get; private set; }
}
