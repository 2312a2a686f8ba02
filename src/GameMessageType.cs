// The IDs the client switches on for messages from the server; the same numbers as GameServerMessageID.
public enum GameMessageType
{
	/// <summary>
	/// Each member takes its number from its GameServerMessageID counterpart, so casting between
	/// the two enums keeps the meaning, and renumbering the server IDs carries over here
	/// automatically.
	/// </summary>
	GameServerInitiateConnectionResponse = GameServerMessageID.InitiateConnectionResponse,
	GameServerLeave = GameServerMessageID.Leave,
	GameServerAuthTicketResponse = GameServerMessageID.AuthTicketResponse,
	GameServerPostOrder = GameServerMessageID.PostOrder,
	GameServerPostOrderResponse = GameServerMessageID.PostOrderResponse,
	GameServerPostStateChange = GameServerMessageID.PostStateChange,
	GameServerPlayerUpdate = GameServerMessageID.PlayerUpdate,
	/// <summary>
	/// This is the only member named with a Message suffix; its value is AIExecutionMode.
	/// </summary>
	GameServerAIExecutionModeMessage = GameServerMessageID.AIExecutionMode,
	GameServerChat = GameServerMessageID.Chat,
	GameServerDownloadGameResponse = GameServerMessageID.DownloadGameResponse,
	GameServerDownloadGameFailure = GameServerMessageID.DownloadGameFailure,
	GameServerUpdateGlobalTimer = GameServerMessageID.UpdateGlobalTimer,
	GameServerUpdateEndTurnTimer = GameServerMessageID.UpdateEndTurnTimer,
	GameServerDownloadDumpRequest = GameServerMessageID.DownloadDumpRequest
}
