/*
 * Carries one chat message to handlers of the chat service's received event.
 */
using System;

public class ChatMessageReceivedEventArgs : EventArgs
{
	public ChatMessageReceivedEventArgs(ChatMessage message)
	{
		this.Message = message;
	}

	public ChatMessage Message { get; private set; }
}
