using Cyrotor.AI.Common;
using Cyrotor.Interop.Steamworks;

/// <summary>
/// Someone who plays an empire: a person at a machine (graphical) or the AI (headless), with the
/// state of its client as the server last heard it.
/// </summary>
public class Player
{
	public Player(Empire empire)
	{
		this.Empire = empire;
		this.LocalizedName = string.Empty;
		this.GameClientState = string.Empty;
	}

	public Empire Empire { get; private set; }

	public PlayerType Type { get; set; }

	public PlayerLocation Location { get; set; }

	public string LocalizedName { get; set; }

	public SteamID SteamID { get; set; }

	public int TeamIndex { get; set; }

	public AIPlayerExecutionMode AiExecutionMode { get; set; }

	public string GameClientState { get; set; }

	public GameDiagnosticsInfo GameDiagnosticsInfo { get; set; }

	public SynchronizationState SynchronizationState { get; set; }
}
