using Cyrotor.Unity.Messaging;

/// <summary>
/// The server's end-turn timer as the clients should show it: its duration and the time elapsed, in seconds.
/// </summary>
public class GameServerUpdateEndTurnTimerMessage : GameServerMessage
{
	public GameServerUpdateEndTurnTimerMessage() : base(GameServerMessageID.UpdateEndTurnTimer)
	{
	}

	public GameServerUpdateEndTurnTimerMessage(double duration, double elapsedTime) : this()
	{
		this.Duration = duration;
		this.ElapsedTime = elapsedTime;
	}

	public double Duration { get; private set; }

	public double ElapsedTime { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Duration);
		writer.Write(this.ElapsedTime);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Duration = reader.ReadDouble();
		this.ElapsedTime = reader.ReadDouble();
	}
}
