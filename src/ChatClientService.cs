using System;
using System.Collections.Generic;

/// <summary>
/// The chat of a game played on one machine: a posted message is kept and arrives at once.
/// </summary>
public class ChatClientService : IChatClientService
{
	private readonly List<ChatMessage> messages = new List<ChatMessage>();

	public event EventHandler<ChatMessageReceivedEventArgs> OnChatMessageReceived;

	public void PostMessage(ChatMessage message)
	{
		this.messages.Add(message);
		if (this.OnChatMessageReceived != null)
		{
			this.OnChatMessageReceived(this, new ChatMessageReceivedEventArgs(message));
		}
	}
}
