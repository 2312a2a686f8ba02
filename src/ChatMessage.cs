using Cyrotor.Interop.Steamworks;

/// <summary>
/// A line of chat: who sent it, to whom (null: everyone), its text and how it is shown.
/// </summary>
public class ChatMessage
{
	public ChatMessage(string text) : this(text, ChatMessageOption.NoOption)
	{
	}

	public ChatMessage(string text, ChatMessageOption option) : this(default(SteamID), null, text, option)
	{
	}

	public ChatMessage(SteamID sender, SteamID[] recipients, string text, ChatMessageOption option)
	{
		this.Sender = sender;
		this.Recipients = recipients;
		this.Text = text;
		this.Option = option;
	}

	public SteamID Sender { get; private set; }

	public SteamID[] Recipients { get; private set; }

	public string Text { get; private set; }

	public ChatMessageOption Option { get; private set; }
}
