using System;

public class ConstructionChangeEventArgs : EventArgs
{
	public ConstructionChangeEventArgs(ConstructionChangeEventAction action, Construction construction)
	{
		this.Action = action;
		this.Construction = construction;
	}

	public ConstructionChangeEventAction Action { get; private set; }

	public Construction Construction { get; private set; }

	/// <summary>
	/// What the construction is built for (a star system, a planet, ...).
	/// </summary>
	public object Context
	{
		get
		{
			return (this.Construction != null) ? this.Construction.ConstructionContext : null;
		}
	}
}
