using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;

/// <summary>
/// The chat: a notice (system or local) and a line that came through the server are shown here at
/// once; a player's line goes through the server, which hands it on to the players its option names
/// (everyone unless it names the alliance).
/// </summary>
public class ChatClientService : IChatClientService
{
	private readonly List<ChatMessage> messages = new List<ChatMessage>();

	public event EventHandler<ChatMessageReceivedEventArgs> OnChatMessageReceived;

	public void PostMessage(ChatMessage message)
	{
		if ((message.Option & (ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal | ChatMessageOption.ScopeNetwork)) == ChatMessageOption.NoOption)
		{
			ISessionService sessionService = Services.GetService<ISessionService>();
			GameClient gameClient = (sessionService != null && sessionService.Session != null) ? sessionService.Session.GameClient as GameClient : null;
			if (gameClient != null && !string.IsNullOrEmpty(message.Text) && message.Text.Trim().Length > 0)
			{
				ChatMessageOption recipient = message.Option & (ChatMessageOption.RecipientGlobal | ChatMessageOption.RecipientAlliance);
				Message chatMessage = new GameClientChatMessage(message.Text, (recipient != ChatMessageOption.NoOption) ? recipient : ChatMessageOption.RecipientGlobal);
				gameClient.SendMessageToServer(ref chatMessage);
			}
			return;
		}
		this.messages.Add(message);
		if (this.OnChatMessageReceived != null)
		{
			this.OnChatMessageReceived(this, new ChatMessageReceivedEventArgs(message));
		}
	}
}
