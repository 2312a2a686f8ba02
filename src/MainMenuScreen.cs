using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

/// <summary>
/// The main menu screen; it shows the game version and opens the lobby of a new game.
/// </summary>
public class MainMenuScreen : GuiScreen
{
	// The local user's ID when Steam does not run.
	public static readonly Cyrotor.Interop.Steamworks.SteamID LocalSteamID = new Cyrotor.Interop.Steamworks.SteamID(1uL);

	public GameVersionInfoItem GameVersionInfoItem;

	/// <summary>
	/// The lobby asked for last, and whether its session starts by itself once open.
	/// </summary>
	public Cyrotor.Unity.Session.SessionMode RequestedSessionMode { get; private set; }

	public bool AutoStart { get; private set; }

	/// <summary>
	/// The save last written to the save folder, by this process or an earlier one (null when none).
	/// </summary>
	public static GameSaveDescriptor GetLastSave()
	{
		IGameSerializationService service = Cyrotor.Unity.Framework.Services.GetService<IGameSerializationService>();
		if (service == null)
		{
			return null;
		}
		System.IO.FileInfo[] saves = new System.IO.DirectoryInfo(GameApplication.CurrentGameSaveDirectory).GetFiles("*" + GameSerializationService.SaveFileExtension);
		System.Array.Sort(saves, (left, right) => right.LastWriteTimeUtc.CompareTo(left.LastWriteTimeUtc));
		foreach (System.IO.FileInfo save in saves)
		{
			GameSaveDescriptor gameSaveDescriptor = service.RetrieveGameSaveDescriptor(save.Name);
			if (gameSaveDescriptor != null)
			{
				return gameSaveDescriptor;
			}
		}
		return null;
	}

	/// <summary>
	/// Opens a lobby hosted here; once its session is open the new-game screen shows it, and with
	/// auto start the local player is ready at once, which launches the game.
	/// </summary>
	public void OpenLobbyAndWatchSessionOpening(Cyrotor.Unity.Session.SessionMode sessionMode, bool autoStart)
	{
		this.RequestedSessionMode = sessionMode;
		this.AutoStart = autoStart;
		SessionService sessionService = Services.GetService<ISessionService>() as SessionService;
		sessionService.SessionChange += this.SessionService_SessionChange;
		// Without Steam nobody else can join a lobby hosted here: it is played as a single player session.
		sessionService.OpenSession((sessionMode == SessionMode.Host) ? SessionMode.Single : sessionMode, MainMenuScreen.LocalSteamID);
	}

	private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
	{
		if (e.Action != SessionChangeAction.CreateSucceeded && e.Action != SessionChangeAction.CreateFailed)
		{
			return;
		}
		((ISessionService)sender).SessionChange -= this.SessionService_SessionChange;
		if (e.Action == SessionChangeAction.CreateFailed)
		{
			Diagnostics.LogError("The lobby could not be opened.");
			return;
		}
		NewGameScreen newGameScreen = Gui.GuiService.GetWindow<NewGameScreen>(true);
		newGameScreen.Session = e.Session;
		Gui.GuiService.HideWindow(this);
		Gui.GuiService.ShowWindow(newGameScreen);
		if (this.AutoStart)
		{
			e.Session.LocalPlayerReady = true;
		}
	}
}
