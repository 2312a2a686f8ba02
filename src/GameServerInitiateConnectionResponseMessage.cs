/*
 * Answers a connection attempt with one flag telling whether a game is already in progress,
 * written and read back as a single boolean byte.
 */
using Cyrotor.Unity.Messaging;

public class GameServerInitiateConnectionResponseMessage : GameServerMessage
{
	public GameServerInitiateConnectionResponseMessage() : base(GameServerMessageID.InitiateConnectionResponse)
	{
	}

	public GameServerInitiateConnectionResponseMessage(bool gameInProgress) : this()
	{
		this.GameInProgress = gameInProgress;
	}

	public bool GameInProgress { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GameInProgress);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GameInProgress = reader.ReadBoolean();
	}
}
