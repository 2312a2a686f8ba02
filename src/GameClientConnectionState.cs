/// <summary>
/// Client connection stages; Disconnect reads them to choose between cancelling auth, closing P2P
/// or ignoring the call.
/// </summary>
public enum GameClientConnectionState
{
	UnConnected,
	ConnectingToServer,
	ConnectingToServerRetry,
	ConnectedToServer,
	ConnectionToServerHasFailed,
	ConnectionToServerHasTimedOut,
	AuthenticatingToServer,
	AuthenticatedToServer,
	AuthenticationHasFailed,
	DisconnectedFromServer
}
