/// <summary>
/// The main menu screen; it shows the game version.
/// </summary>
public class MainMenuScreen : GuiScreen
{
	public GameVersionInfoItem GameVersionInfoItem;

	/// <summary>
	/// The lobby asked for last, and whether its session starts by itself once open.
	/// </summary>
	public Cyrotor.Unity.Session.SessionMode RequestedSessionMode { get; private set; }

	public bool AutoStart { get; private set; }

	/// <summary>
	/// The save the game serialization service holds last (null when none).
	/// </summary>
	public static GameSaveDescriptor GetLastSave()
	{
		IGameSerializationService service = Cyrotor.Unity.Framework.Services.GetService<IGameSerializationService>();
		return (service != null) ? service.GameSaveDescriptor : null;
	}

	public void OpenLobbyAndWatchSessionOpening(Cyrotor.Unity.Session.SessionMode sessionMode, bool autoStart)
	{
		this.RequestedSessionMode = sessionMode;
		this.AutoStart = autoStart;
	}
}
