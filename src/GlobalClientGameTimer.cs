/// <summary>
/// The client side of the global timer: the duration and elapsed time last sent by the server.
/// </summary>
public class GlobalClientGameTimer
{
	public double Duration { get; private set; }

	public double ElapsedTime { get; private set; }

	public void ProcessUpdateMessage(GameServerUpdateGlobalTimerMessage message)
	{
		if (message == null)
		{
			return;
		}
		this.Duration = message.Duration;
		this.ElapsedTime = message.ElapsedTime;
	}
}
