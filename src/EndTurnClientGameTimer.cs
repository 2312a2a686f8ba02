/// <summary>
/// The client side of the end-turn timer: the duration and elapsed time last sent by the server.
/// </summary>
public class EndTurnClientGameTimer
{
	public double Duration { get; private set; }

	public double ElapsedTime { get; private set; }

	public void ProcessUpdateMessage(GameServerUpdateEndTurnTimerMessage message)
	{
		if (message == null)
		{
			return;
		}
		this.Duration = message.Duration;
		this.ElapsedTime = message.ElapsedTime;
	}
}
