/// <summary>
/// Numbers each server message kind as a 16-bit value, grouped in blocks of hundreds by topic.
/// </summary>
public enum GameServerMessageID : short
{
	InitiateConnectionResponse = 1001,
	Leave = 1002,
	AuthTicketResponse = 1010,
	PostOrder = 1101,
	PostOrderResponse = 1102,
	PostStateChange = 1103,
	PlayerUpdate = 1104,
	AIExecutionMode = 1105,
	Chat = 1201,
	DownloadGameResponse = 1301,
	DownloadGameFailure = 1302,
	UpdateGlobalTimer = 1401,
	UpdateEndTurnTimer = 1402,
	DownloadDumpRequest = 1901
}
