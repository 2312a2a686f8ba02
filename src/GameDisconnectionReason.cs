/// <summary>
/// Reasons a disconnection can carry; Default is the zero value.
/// </summary>
public enum GameDisconnectionReason
{
	Default,
	ClientLeft,
	HostLeft,
	GameHasEnded,
	P2PFailure,
	Desync,
	SteamServerFailure,
	AuthFailure,
	TimedOut
}
