using System.Diagnostics;
using Cyrotor.Unity.Messaging;

/// <summary>
/// The server side of the end-turn timer: it counts the time since Initialize and tells the clients
/// about it once a second while the server runs.
/// </summary>
public class EndTurnServerGameTimer
{
	private const double UpdatePeriod = 1.0;

	private readonly Stopwatch stopwatch = new Stopwatch();

	private GameServer gameServer;

	private double lastUpdateTime = double.MinValue;

	public EndTurnServerGameTimer(GameServer gameServer)
	{
		this.gameServer = gameServer;
	}

	public double Duration { get; set; }

	public double ElapsedTime
	{
		get
		{
			return this.stopwatch.Elapsed.TotalSeconds;
		}
	}

	public void Initialize()
	{
		this.stopwatch.Reset();
		this.stopwatch.Start();
		this.lastUpdateTime = double.MinValue;
	}

	public void Run()
	{
		double elapsedTime = this.ElapsedTime;
		if (this.gameServer == null || elapsedTime - this.lastUpdateTime < EndTurnServerGameTimer.UpdatePeriod)
		{
			return;
		}
		this.lastUpdateTime = elapsedTime;
		Message message = new GameServerUpdateEndTurnTimerMessage(this.Duration, elapsedTime);
		this.gameServer.SendMessageToClients(ref message);
	}

	public void Release()
	{
		this.stopwatch.Stop();
		this.gameServer = null;
	}
}
