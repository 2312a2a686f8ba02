using Cyrotor.Unity.Messaging;

/// <summary>
/// The server's global timer as the clients should show it: its duration and the time elapsed, in seconds.
/// </summary>
public class GameServerUpdateGlobalTimerMessage : GameServerMessage
{
	public GameServerUpdateGlobalTimerMessage() : base(GameServerMessageID.UpdateGlobalTimer)
	{
	}

	public GameServerUpdateGlobalTimerMessage(double duration, double elapsedTime) : this()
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
