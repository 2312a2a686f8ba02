using System;

/// <summary>
/// Tells that the end-turn timer changed: its duration, the game time it ends at and its kind.
/// </summary>
public class EndTurnTimeChangedEventArgs : EventArgs
{
	public EndTurnTimeChangedEventArgs(double duration, double endTime, GameTimerType timerType)
	{
		this.Duration = duration;
		this.EndTime = endTime;
		this.TimerType = timerType;
	}

	public double Duration { get; private set; }

	public double EndTime { get; private set; }

	public GameTimerType TimerType { get; private set; }
}
