/// <summary>
/// Short-sized ids for client messages; each message class passes its own to the base constructor.
/// </summary>
public enum GameClientMessageID : short
{
	InitiateConnection = 2001,
	Leave = 2002,
	AuthTicket = 2010,
	PostOrder = 2101,
	PostOrderResponse = 2102,
	State = 2103,
	Chat = 2201,
	DownloadGame = 2301,
	GameDiagnosticsInfo = 2901,
	DumpDownloadResponse = 2902,
	DumpDownloadFailure = 2903
}
