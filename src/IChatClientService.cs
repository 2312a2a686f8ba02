using System;
using Cyrotor.Unity.Framework;

/// <summary>
/// The chat: posts a message and tells when one arrives.
/// </summary>
public interface IChatClientService : IService
{
	event EventHandler<ChatMessageReceivedEventArgs> OnChatMessageReceived;

	void PostMessage(ChatMessage message);
}
