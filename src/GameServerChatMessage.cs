/*
 * Packs the sender's Steam ID, the chat text and a chat option after the base fields, and Unpack
 * reads them back in that same order.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Messaging;

/// <summary>
/// A player's line of chat that the server hands on to each of its recipients.
/// </summary>
public class GameServerChatMessage : GameServerMessage
{
	public GameServerChatMessage() : base(GameServerMessageID.Chat)
	{
	}

	public GameServerChatMessage(SteamID sender, string text, ChatMessageOption option) : this()
	{
		this.Sender = sender;
		this.Text = text;
		this.Option = option;
	}

	public SteamID Sender { get; private set; }

	public string Text { get; private set; }

	public ChatMessageOption Option { get; private set; }

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.Sender);
		// BinaryWriter.Write(string) throws on null, so a null text is sent as an empty string and
		// the receiver gets "" rather than null.
		writer.Write(this.Text ?? string.Empty);
		writer.Write((int)this.Option);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Sender = new SteamID(reader.ReadUInt64());
		this.Text = reader.ReadString();
		this.Option = (ChatMessageOption)reader.ReadInt32();
	}
}
