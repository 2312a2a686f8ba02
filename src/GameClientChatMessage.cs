using Cyrotor.Unity.Messaging;

/// <summary>
/// A player's line of chat sent to the server, with the option that names its recipients.
/// </summary>
public class GameClientChatMessage : GameClientMessage
{
	public GameClientChatMessage() : base(GameClientMessageID.Chat)
	{
	}

	public GameClientChatMessage(string text, ChatMessageOption option) : this()
	{
		this.Text = text;
		this.Option = option;
	}

	public string Text { get; private set; }

	public ChatMessageOption Option { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Text ?? string.Empty);
		writer.Write((int)this.Option);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Text = reader.ReadString();
		this.Option = (ChatMessageOption)reader.ReadInt32();
	}
}
