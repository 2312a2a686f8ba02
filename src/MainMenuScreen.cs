using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

/// <summary>
/// The main menu screen; it shows the game version and a button for each entry of its data: a new
/// game's lobby, the last save, the journal, the downloadable contents, quitting.
/// </summary>
public class MainMenuScreen : GuiScreen
{
	public const string NewGameEntry = "NewGame";

	public const string ContinueEntry = "Continue";

	// The local user's ID when Steam does not run.
	public static readonly Cyrotor.Interop.Steamworks.SteamID LocalSteamID = new Cyrotor.Interop.Steamworks.SteamID(1uL);

	public GameVersionInfoItem GameVersionInfoItem;

	public AgeTransform EntriesTable;

	public UnityEngine.Transform GameMenuItemPrefab;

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
	/// The button the screen made for the entry of that name (null when the data has no such entry).
	/// </summary>
	public AgeControlButton GetEntryButton(string entryName)
	{
		foreach (GameMenuItem item in this.EntriesTable.GetComponentsInChildren<GameMenuItem>())
		{
			AgeControlButton button = item.ButtonAgeTransform.GetComponent<AgeControlButton>();
			if (button != null && item.AgeTransform.Visible && (string)button.OnActivateDataObject == entryName)
			{
				return button;
			}
		}
		return null;
	}

	// The entries are read as the menu shows: a test of the catalog loads the window before the data.
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		MainMenuScreenGuiElement.MainMenuEntry[] entries = ((MainMenuScreenGuiElement)this.WindowGuiElement).Entries;
		this.EntriesTable.ReserveChildren(entries.Length, this.GameMenuItemPrefab, "Entry");
		this.EntriesTable.RefreshChildrenArray<MainMenuScreenGuiElement.MainMenuEntry>(entries, this.RefreshEntry);
		AgeControlButton continueButton = this.GetEntryButton(MainMenuScreen.ContinueEntry);
		if (continueButton != null)
		{
			continueButton.AgeTransform.Enable = MainMenuScreen.GetLastSave() != null;
		}
	}

	private void RefreshEntry(AgeTransform tableItem, MainMenuScreenGuiElement.MainMenuEntry entry, int index)
	{
		GameMenuItem item = tableItem.GetComponent<GameMenuItem>();
		AgeControlButton button = item.ButtonAgeTransform.GetComponent<AgeControlButton>() ?? item.ButtonAgeTransform.gameObject.AddComponent<AgeControlButton>();
		button.OnActivateObject = this.gameObject;
		button.OnActivateMethod = "OnEntryCb";
		button.OnActivateDataObject = entry.Name;
		button.AgeTransform.Enable = entry.Enabled;
		item.LabelLeft.Text = Gui.Localize("%MainMenu" + entry.Name + "Title");
		item.ShowLeftLabel();
	}

	private void OnEntryCb(UnityEngine.GameObject control)
	{
		string entryName = (string)control.GetComponent<AgeControlButton>().OnActivateDataObject;
		switch (entryName)
		{
		case MainMenuScreen.NewGameEntry:
			this.OpenLobbyAndWatchSessionOpening(SessionMode.Single, false);
			break;
		case MainMenuScreen.ContinueEntry:
			GameSaveDescriptor gameSaveDescriptor = MainMenuScreen.GetLastSave();
			if (gameSaveDescriptor == null)
			{
				Diagnostics.LogWarning("There is no save to continue.");
				return;
			}
			Services.GetService<IGameSerializationService>().LoadGame(gameSaveDescriptor);
			break;
		case "Journal":
			Gui.GuiService.HideWindow(this);
			Gui.GuiService.ShowWindow<JournalModalWindow>();
			break;
		case "DLC":
			Gui.GuiService.ShowWindow<DLCModalWindow>();
			break;
		case "Quit":
			Cyrotor.Unity.Framework.Application.Quit();
			break;
		}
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
