using System;

public class VictoryConditionRaisedEventArgs : EventArgs
{
	public VictoryConditionRaisedEventArgs(VictoryConditionDefinition victoryConditionDefinition, Empire empire)
	{
		this.VictoryConditionDefinition = victoryConditionDefinition;
		this.Empire = empire;
	}

	public VictoryConditionDefinition VictoryConditionDefinition { get; private set; }

	/// <summary>
	/// The empire that won by this condition.
	/// </summary>
	public Empire Empire { get; private set; }
}
