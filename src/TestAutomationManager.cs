/*
 * Provides coroutine steps that automated tests use to drive the game: waiting for services,
 * windows and turn states, opening and hiding windows, writing registry settings, starting and
 * closing sessions, switching AI control, switching empires, saving, loading, taking screenshots
 * and ending turns in a loop. BindServices registers the manager as ITestAutomationService and
 * builds a TestConfiguration from the ExecuteTest command-line argument or, when present, from
 * TestConfiguration.json. It then looks up the named test in the Assembly-CSharp assembly and
 * starts it. Update calls Run on that test until it reports finished, then quits the application.
 * Most steps yield null to wait one frame between polls, so callers must run them as coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cyrotor;
using Cyrotor.AI.Common.IO;
using Cyrotor.AI.Common.IO.Messages;
using Cyrotor.Test;
using Cyrotor.Unity;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Newtonsoft.Json;
using UnityEngine;
using Application = Cyrotor.Unity.Framework.Application;
using Coroutine = Cyrotor.Coroutine;

public class TestAutomationManager : Manager, ITestAutomationService
{
    /// <summary>
    /// Upper bound in seconds for one whole turn in LaunchAutoTurn, measured from the end-turn
    /// request until the main turn state returns; the failure message in
    /// FailIfTurnMaximumDurationElapsed also prints it.
    /// </summary>
    private const float MaxTurnDuration = 300f; // 5 minutes
    /// <summary>
    /// Absolute path of TestConfiguration.json, resolved in BindServices.
    /// </summary>
    private string testFilePath;
    /// <summary>
    /// Null when the game is not under test, in which case Update does nothing; set in BindServices
    /// and cleared by Update once the test finishes.
    /// </summary>
    private TestConfiguration testConfiguration;

    /// <summary>
    /// False whenever no configuration is loaded, including after Update clears it at the end of a
    /// test.
    /// </summary>
    public bool DisableAIHttpServer => this.testConfiguration != null && this.testConfiguration.DisableAIHttpServer;

    public TestAutomationManager()
    {
    }

    /// <summary>
    /// Waits for IGuiService to be registered before polling Gui.GuiService.Loaded, checking once
    /// per frame with no time limit.
    /// </summary>
    public IEnumerator WaitUntilReady()
    {
        yield return this.WaitForService<IGuiService>();

        while (!Gui.GuiService.Loaded)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Polls the service registry once per frame until a service of type T is registered; there is
    /// no time limit.
    /// </summary>
    public IEnumerator WaitForService<T>() where T : class, IService
    {
        while (Services.GetService<T>() == null)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Unlike OpenWindow, this only polls IsReady each frame; it never shows the window and never
    /// times out.
    /// </summary>
    public IEnumerator WaitForWindow(string windowName)
    {
        GuiWindow window = Gui.GuiService.GetWindow(windowName) as GuiWindow;
        while (!window.IsReady)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Polls each frame until the named window's Visible flag is no longer true.
    /// </summary>
    public IEnumerator WaitForWindowHide(string windowName)
    {
        GuiWindow window = Gui.GuiService.GetWindow(windowName) as GuiWindow;
        while (window.Visible == true)
        {
            yield return null;
        }
    }

    public IEnumerator OpenWindow(string windowName)
    {
        GuiWindow window = Gui.GuiService.GetWindow(windowName) as GuiWindow;
        Gui.GuiService.ShowWindow(window);
        // beforeTurn marks when the show request was made; each frame the elapsed seconds are
        // compared against a fixed 10-second limit.
        DateTime beforeTurn = DateTime.Now;
        float time = (float)(DateTime.Now - beforeTurn).TotalSeconds;
        while (!window.IsReady)
        {
            time = (float)(DateTime.Now - beforeTurn).TotalSeconds;

            // Past 10 seconds, each blocker the method can detect is logged: a visible modal, a
            // visible GroundBattleScreen, or the window's own AgeTransform being hidden, disabled
            // or still running modifiers. A CannotOpenScreen screenshot is then captured, failure
            // is reported and yield break ends the coroutine.
            if (time > 10)
            {
                if (Gui.GuiGameWindowService.IsAnyModalVisible)
                {
                    Jenkins.Log("{0} is preventing the opening of {1}", Gui.GuiGameWindowService.GetFirstVisibleModalWindow().name, windowName);
                }

                GroundBattleScreen screen = Gui.GuiService.GetWindow<GroundBattleScreen>();
                if (screen != null && screen.Visible)
                {
                    Jenkins.Log("{0} is preventing the opening of {1} ", "GroundBattleScreen", windowName);
                }

                if (!window.AgeTransform.Visible)
                {
                    Jenkins.Log("{0} is not visible", windowName);
                }

                if (!window.AgeTransform.Enable)
                {
                    Jenkins.Log("{0} is not enabled", windowName);
                }

                if (window.AgeTransform.ModifiersRunning)
                {
                    Jenkins.Log("{0} has modifiers running", windowName);
                }

                yield return this.CaptureScreenshot("CannotOpenScreen");
                Assert.Fail("Could not open window {0} after 10 seconds", windowName);
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Requests the hide, then waits with no time limit until the window reports itself invisible.
    /// </summary>
    public IEnumerator HideWindow(string windowName)
    {
        Gui.GuiService.HideWindow(windowName);
        yield return this.WaitForWindowHide(windowName);
    }

    /// <summary>
    /// Delegates to the main menu screen and yields one frame; it does not wait for the session to
    /// open.
    /// </summary>
    public IEnumerator OpenLobbyAndWatchSessionOpening(SessionMode sessionMode, bool autoStart)
    {
        MainMenuScreen guiWindow = Gui.GuiService.GetWindow<MainMenuScreen>();
        guiWindow.OpenLobbyAndWatchSessionOpening(sessionMode, autoStart);

        yield return null;
    }

    /// <summary>
    /// MainMenuScreen.GetLastSave supplies the descriptor; loading is only requested when
    /// IGameSerializationService is registered, and the method yields a single frame without
    /// waiting for the load to complete.
    /// </summary>
    public IEnumerator LoadLastSave()
    {
        GameSaveDescriptor saveDescriptor = MainMenuScreen.GetLastSave();
        if (saveDescriptor == null)
        {
            Gui.LogWarning("No save found");
            Assert.Fail("Trying to load the last save");
        }

        IGameSerializationService service = Services.GetService<IGameSerializationService>();
        if (service != null)
        {
            service.LoadGame(saveDescriptor);
        }

        yield return null;
    }

    /// <summary>
    /// Restores every registry-backed setting that declares a non-empty DefaultName by writing that
    /// name to its RegistryPath; TutorialMode is left untouched.
    /// </summary>
    public IEnumerator SetDefaultGameSettings()
    {
        IDatabase<GameSettingDefinition> settingDefinitionsDatabase = Databases.GetDatabase<GameSettingDefinition>();

        foreach (GameSettingDefinition setting in settingDefinitionsDatabase)
        {
            if (setting.SaveInRegistry
                && !string.IsNullOrEmpty(setting.DefaultName)
                && setting.Name != "TutorialMode")
            {
                Application.Registry.SetValue(setting.RegistryPath, setting.DefaultName);
            }
        }

        yield return null;
    }

    /// <summary>
    /// SetGameSetting and SetGameOption behave identically: each writes the raw string to the given
    /// registry path and yields one frame.
    /// </summary>
    public IEnumerator SetGameSetting(string settingRegistryPath, string settingValue)
    {
        Application.Registry.SetValue(settingRegistryPath, settingValue);

        yield return null;
    }

    public IEnumerator SetGameOption(string optionRegistryPath, string optionValue)
    {
        Application.Registry.SetValue(optionRegistryPath, optionValue);

        yield return null;
    }

    /// <summary>
    /// The key is the competitor slot prefix followed by the slot number and "/Faction", so slot 2
    /// writes to the prefix plus "2/Faction".
    /// </summary>
    public IEnumerator SetSlotFaction(int slotNumber, string factionName)
    {
        Application.Registry.SetValue(GameSettingManager.CompetitorSlotRegistryPathPrefix + slotNumber + "/Faction", factionName);

        yield return null;
    }

    /// <summary>
    /// Flips LocalPlayerReady rather than setting it, so the player must start not ready for this
    /// to mark them ready. The lobby is also flagged as an autotest before waiting, with no time
    /// limit, for GameReady.
    /// </summary>
    public IEnumerator StartSession()
    {
        NewGameScreen screen = Gui.GuiService.GetWindow<NewGameScreen>();
        screen.Session.LocalPlayerReady = !screen.Session.LocalPlayerReady;

        screen.Session.SetLobbyData(Cyrotor.Unity.Session.LobbyData.IsAutotest, true);

        while (!Gui.GuiGameWindowService.GameReady)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Covers the screen with the black curtain, then disconnects the session's game client with
    /// the ClientLeft reason; the casts require the session service to hold a Session whose client
    /// is a GameClient.
    /// </summary>
    public IEnumerator CloseSession()
    {
        Gui.GuiService.ShowWindow<BlackCurtainWindow>(true);
        ISessionService sessionService = Services.GetService<ISessionService>();
        GameClient gameClient = (GameClient)((Session)sessionService.Session).GameClient;
        gameClient.Disconnect(GameDisconnectionReason.ClientLeft, 0, null, null);
        yield return null;
    }

    /// <summary>
    /// DoQuickSave starts the save; the loop then waits for as long as IsSaving stays true.
    /// </summary>
    public IEnumerator QuickSave()
    {
        Gui.GuiService.DoQuickSave();
        while (Gui.GuiGameWindowService.IsSaving)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Requests a quick load, then waits for as long as the loading window is shown.
    /// </summary>
    public IEnumerator QuickLoad()
    {
        Gui.GuiService.DoQuickLoad();
        while (Gui.GuiGameWindowService.IsInLoadingWindow)
        {
            yield return null;
        }
    }

    /// <summary>
    /// A null or empty name throws at once, before any frame is yielded. The file name carries ten
    /// digits for day, month, hour, minute and second, each padded to two, so hour 9 and minute 5
    /// appear as 0905; no year is included. WaitForEndOfFrame comes first so the image holds the
    /// fully rendered frame, and the file goes to the application's temp directory.
    /// </summary>
    public IEnumerator CaptureScreenshot(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException("name");
        }

        DateTime now = DateTime.Now;
        string fileName = string.Format("Screenshot-{0}-{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}.png", name, now.Day, now.Month, now.Hour, now.Minute, now.Second);
        string filePath = System.IO.Path.Combine(Application.TempDirectory, fileName);

        yield return new WaitForEndOfFrame();

        UnityEngine.Application.CaptureScreenshot(filePath);
    }

    /// <summary>
    /// Waits for the main turn state like WaitForMainTurn, but also hides the cutscene modal on any
    /// frame where it is visible.
    /// </summary>
    public IEnumerator WaitForMainTurnAndSkipCutscene()
    {
        IEndTurnControl endturnControl = Services.GetService<IEndTurnService>() as IEndTurnControl;
        CutsceneModalWindow cutSceneModalWindow = Gui.GuiService.GetWindow<CutsceneModalWindow>();

        while (endturnControl.LastGameClientState as GameClientState_Turn_Main == null)
        {
            if (cutSceneModalWindow.Visible == true)
            {
                Gui.GuiService.HideWindow(cutSceneModalWindow);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Polls the end-turn control's last client state each frame until it is a
    /// GameClientState_Turn_Main, with no time limit.
    /// </summary>
    public IEnumerator WaitForMainTurn()
    {
        IEndTurnControl endturnControl = Services.GetService<IEndTurnService>() as IEndTurnControl;

        while (endturnControl.LastGameClientState as GameClientState_Turn_Main == null)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Posts one ChangePlayerStateMessage per non-eliminated major empire, passing the negation of
    /// state, so activating sends false and deactivating sends true. All messages are posted before
    /// any waiting, and the loop then checks them together.
    /// </summary>
    public IEnumerator ActivateAllAIs(bool state)
    {
        Jenkins.Log(state ? "Activate AI on all empires." : "Deactivate AI on all empires");

        List<Message> messagesToWait = new List<Message>();
        IAIService aiService = Services.GetService<IAIService>();
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;

        foreach (MajorEmpire majorEmpire in game.EnumerableNonEliminatedMajorEmpires)
        {
            ChangePlayerStateMessage message = new ChangePlayerStateMessage(majorEmpire.Index, !state);
            aiService.TestOnly_PostToAI(message);

            messagesToWait.Add(message);
        }

        bool allMessageDone;
        do
        {
            // Yielding before the check makes at least one frame pass, even when no empire got a
            // message and the list is empty.
            yield return null;

            allMessageDone = true;
            for (int i = 0; i < messagesToWait.Count; i++)
            {
                allMessageDone &= messagesToWait[i].State == MessageState.Done;
            }
        }
        while (!allMessageDone);

        // Done is called on the messages only after every one has reached MessageState.Done, not
        // as each one finishes.
        for (int i = 0; i < messagesToWait.Count; i++)
        {
            messagesToWait[i].Done();
        }
    }

    /// <summary>
    /// Single-empire form of ActivateAllAIs: slotNumber is used as the message's empire index, and
    /// the same negated flag is sent.
    /// </summary>
    public IEnumerator ActivateAIOnSlot(int slotNumber, bool state)
    {
        Jenkins.Log(state ? "Activate AI on empire {0}." : "Deactivate AI on empire {0}", slotNumber);
        IAIService aiService = Services.GetService<IAIService>();

        ChangePlayerStateMessage message = new ChangePlayerStateMessage(slotNumber, !state);
        aiService.TestOnly_PostToAI(message);

        while (message.State != MessageState.Done)
        {
            yield return null;
        }

        message.Done();
    }

    /// <summary>
    /// Finds the empire by its Index property, not by array position. Only a major empire with a
    /// client controller is switched: the current player empire becomes Headless, the target
    /// becomes Graphical, and the target's client controller is made active. Otherwise nothing
    /// changes, and one frame is yielded either way.
    /// </summary>
    public IEnumerator SwitchToEmpire(int empireIndex)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Gui.Assert(gameService != null);

        Game game = gameService.Game as Game;
        if (game != null && game.Empires != null)
        {
            MajorEmpire empireToSwitch = Array.Find(game.Empires, (Empire match) => match.Index == empireIndex) as MajorEmpire;

            if (empireToSwitch != null && empireToSwitch.PlayerControllers.Client != null)
            {
                MajorEmpire playerEmpire = ((MajorEmpire)Gui.PlayerEmpire);
                playerEmpire.Player.Type = PlayerType.Headless;
                empireToSwitch.Player.Type = PlayerType.Graphical;

                IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
                Gui.Assert(playerControllerRepositoryService != null);

                playerControllerRepositoryService.SetActivePlayerController(empireToSwitch.PlayerControllers.Client);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Ends turnsNumber turns in sequence, or fewer if IsGameEnded reports an end. Each turn waits
    /// turnDuration seconds, retries EndTurn every frame until it returns true, waits for the
    /// finished state and then for the next main turn state.
    /// </summary>
    public IEnumerator LaunchAutoTurn(int turnsNumber, float turnDuration)
    {
        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        IEndTurnControl endturnControl = endTurnService as IEndTurnControl;

        int remainingTurns = turnsNumber;
        bool abort = false;

        Jenkins.Log("Starting turn {0}; {1} turn(s) remaining", endTurnService.Turn + 1, remainingTurns);
        while (remainingTurns > 0 && !abort)
        {
            // the player lingers on the screen
            yield return Coroutine.WaitForSeconds(turnDuration);

            // Taken after the linger wait, so turnDuration does not count against MaxTurnDuration.
            // All three waiting loops share this start time, so the 300-second limit covers the
            // whole turn: 200 seconds spent before the finished state leaves 100 for the return to
            // the main turn.
            DateTime beforeTurn = DateTime.Now;

            // end turn occurs
            while (!endturnControl.EndTurn())
            {
                yield return null;

                // Ensure that a turn doesn't take forever to compute.
                yield return this.FailIfTurnMaximumDurationElapsed(beforeTurn, MaxTurnDuration);
            }

            while (!(endturnControl.LastGameClientState as GameClientState_Turn_Finished != null))
            {
                yield return null;

                // Ensure that a turn doesn't take forever to compute.
                yield return this.FailIfTurnMaximumDurationElapsed(beforeTurn, MaxTurnDuration);
            }

            Jenkins.Log("Turn is ending...");
            while (!(endturnControl.LastGameClientState as GameClientState_Turn_Main != null))
            {
                yield return null;

                // Ensure that a turn doesn't take forever to compute.
                yield return this.FailIfTurnMaximumDurationElapsed(beforeTurn, MaxTurnDuration);
            }

            TimeSpan span = DateTime.Now - beforeTurn;
            // Minutes and seconds come from the TimeSpan components while the total is floored, so
            // 125.7 seconds logs as 2m5s (total 125s).
            Jenkins.Log("Turn {0} has ended; duration: {1}m{2}s (total {3}s)", endTurnService.Turn, span.Minutes, span.Seconds, Mathf.FloorToInt((float)span.TotalSeconds));

            remainingTurns--;

            if (remainingTurns > 0)
            {
                Jenkins.Log("Turn {0} has started; {1} turn(s) remaining", endTurnService.Turn + 1, remainingTurns);
            }
            else
            {
                Jenkins.Log("Final turn {0} has started", endTurnService.Turn + 1);
            }

            // Close common windows
            CloseWindowsAsNeeded();

            // Checked after every turn; a true result stops the loop even with turns remaining,
            // once the elimination and victory windows have been hidden if visible.
            abort = IsGameEnded();

            if (abort)
            {
                EmpireEliminatedNotificationWindow empireEliminatedNotificationWindow = Gui.GuiService.GetWindow<EmpireEliminatedNotificationWindow>();
                if (empireEliminatedNotificationWindow.Visible)
                {
                    Gui.GuiService.HideWindow(empireEliminatedNotificationWindow);
                }

                VictoryAchievedModalWindow victoryAchievedModalWindow = Gui.GuiService.GetWindow<VictoryAchievedModalWindow>();
                if (victoryAchievedModalWindow.Visible)
                {
                    Gui.GuiService.HideWindow(victoryAchievedModalWindow);
                }
            }
        }
    }

    /// <summary>
    /// Called on each polling frame; below the limit it ends without yielding anything. Past the
    /// limit, an InfiniteTurn screenshot is captured first, then the failure message adds the
    /// server state and the last client state to show where the turn stalled.
    /// </summary>
    private IEnumerator FailIfTurnMaximumDurationElapsed(DateTime beforeTurn, float maxDuration)
    {
        TimeSpan span = DateTime.Now - beforeTurn;

        if (span.TotalSeconds > maxDuration)
        {
            yield return this.CaptureScreenshot("InfiniteTurn");
            IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
            IEndTurnControl endturnControl = endTurnService as IEndTurnControl;
            Assert.Fail("Turn duration exceeded maximum ({0}s). {1} / {2}", TestAutomationManager.MaxTurnDuration, this.GetGameServerState(), endturnControl.LastGameClientState);
        }
    }

    /// <summary>
    /// Requests quit through the framework Application alias, not UnityEngine.Application, then
    /// yields one frame.
    /// </summary>
    public IEnumerator ApplicationQuit()
    {
        Application.Quit();
        yield return null;
    }

    /// <summary>
    /// The player's own elimination is checked first; only if the player survives are major empires
    /// scanned, stopping at the first that has achieved any victory. The logged number is the array
    /// position i, not the empire's Index.
    /// </summary>
    public bool IsGameEnded()
    {
        bool endGameSuccess = false;

        Empire playerEmpire = Gui.PlayerEmpire;
        if (playerEmpire.HasBeenEliminated)
        {
            Jenkins.Log("Tha main empire has been defeated ");
            endGameSuccess = true;
        }
        else
        {
            Empire[] empires = Gui.Game.Empires;
            for (int i = 0; i < empires.Length; ++i)
            {
                if (empires[i] is MajorEmpire)
                {
                    MajorEmpire majorEmpire = empires[i] as MajorEmpire;
                    if (majorEmpire.HasAchievedAnyVictory())
                    {
                        endGameSuccess = true;

                        Jenkins.Log("Empire {0} has achieved victory", i.ToString());
                        break;
                    }
                }
            }
        }

        return endGameSuccess;
    }

    /// <summary>
    /// Used only to add detail to the turn-timeout failure message; it casts the session and its
    /// server to their concrete types.
    /// </summary>
    private GameServerState GetGameServerState()
    {
        Session session = Services.GetService<ISessionService>().Session as Session;
        GameServer gameServer = session.GameServer as GameServer;
        return gameServer.CurrentState as GameServerState;
    }

    /// <summary>
    /// Hides the cutscene, colonization cutscene and ground battle windows when they exist and are
    /// visible, so the next auto turn starts without them in front.
    /// </summary>
    private void CloseWindowsAsNeeded()
    {
        CutsceneModalWindow cutSceneModalWindow = Gui.GuiService.GetWindow<CutsceneModalWindow>();
        if (cutSceneModalWindow != null && cutSceneModalWindow.Visible == true)
        {
            Gui.GuiService.HideWindow(cutSceneModalWindow);
        }

        ColonizationCutsceneModalWindow colonizationCutSceneModalWindow = Gui.GuiService.GetWindow<ColonizationCutsceneModalWindow>();
        if (colonizationCutSceneModalWindow != null && colonizationCutSceneModalWindow.Visible == true)
        {
            Gui.GuiService.HideWindow(colonizationCutSceneModalWindow);
        }

        GroundBattleScreen groundBattleScreen = Gui.GuiService.GetWindow<GroundBattleScreen>();
        if (groundBattleScreen != null && groundBattleScreen.Visible == true)
        {
            Gui.GuiService.HideWindow(groundBattleScreen);
        }
    }

    /// <summary>
    /// The base binding runs before this manager is registered as ITestAutomationService. A
    /// command-line ExecuteTest name creates a configuration first; a TestConfiguration.json file,
    /// when present, replaces it entirely.
    /// </summary>
    public override IEnumerator BindServices()
    {
        yield return base.BindServices();

        Services.AddService<ITestAutomationService>(this);

        string testMethodNameToExecute = GameApplication.CommandLineArguments.ExecuteTest;
        if (!string.IsNullOrEmpty(testMethodNameToExecute))
        {
            Jenkins.Log("The game has been launch in test mode with test: {0}", testMethodNameToExecute);
            this.testConfiguration = new TestConfiguration(testMethodNameToExecute);
        }

        this.testFilePath = Cyrotor.Unity.Framework.Path.GetFullPath("TestConfiguration.json");
        if (File.Exists(this.testFilePath))
        {
            Jenkins.Log("A test configuration file has been found, switch game to test mode.");
            try
            {
                using (StreamReader streamReader = File.OpenText(this.testFilePath))
                {
                    string configurationSerialized = streamReader.ReadToEnd();
                    this.testConfiguration = JsonConvert.DeserializeObject<TestConfiguration>(configurationSerialized);
                }
            }
            catch (Exception ex)
            {
                // A failed read or parse sets the TestResult variable to Error, logs the exception
                // and requests quit.
                Jenkins.Log("Can't deserialize test configuration. Quit the application.");
                Jenkins.SetVariable("TestResult", TestResult.TestState.Error.ToString());
                Diagnostics.LogException(ex);
                Application.Quit();
            }
        }

        if (this.testConfiguration != null)
        {
            // LogFormat comes from the configuration; the command-line constructor leaves it at
            // the enum's default value.
            Application.Preferences.DiagnosticsLogFormat = this.testConfiguration.LogFormat;

            // Only the first test matching MethodNameToExecute in Assembly-CSharp is kept; once
            // started, its results are written to TestResult.json.
            this.testConfiguration.TestResult = TestResult.GetTestsFromAssembly("Assembly-CSharp", this.testConfiguration.MethodNameToExecute).FirstOrDefault();

            if (this.testConfiguration.TestResult != null)
            {
                Jenkins.Log("Start test: {0}", this.testConfiguration.MethodNameToExecute);
                this.testConfiguration.TestResult.Start(Cyrotor.Unity.Framework.Path.GetFullPath("TestResult.json"));
            }
            else
            {
                // No matching test method means the result is set to Error and the application
                // quits.
                Jenkins.Log("Can't retrieve test method: {0}. Quit the application.", this.testConfiguration.MethodNameToExecute);
                Jenkins.SetVariable("TestResult", TestResult.TestState.Error.ToString());
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// Each call runs the test once if it is not finished, then checks again, so a Run that
    /// finishes the test leads to quit within the same call. Clearing testConfiguration before
    /// quitting makes later calls return at the first check.
    /// </summary>
    private void Update()
    {
        if (this.testConfiguration == null)
        {
            return;
        }

        if (!this.testConfiguration.TestResult.IsFinished)
        {
            this.testConfiguration.TestResult.Run();
        }

        if (this.testConfiguration.TestResult.IsFinished)
        {
            this.testConfiguration = null;
            Jenkins.Log("Test ended. Quit application.");
            Application.Quit();
        }
    }

    /// <summary>
    /// Settings for one automated test. Json.NET fills the private-set properties marked
    /// JsonProperty from TestConfiguration.json; TestResult is excluded from JSON and assigned in
    /// BindServices.
    /// </summary>
    public class TestConfiguration
    {
        /// <summary>
        /// Used when deserializing; sets LogFormat to Undefined and leaves the AI HTTP server
        /// enabled.
        /// </summary>
        public TestConfiguration()
        {
            this.LogFormat = Diagnostics.LogFormat.Undefined;
            this.DisableAIHttpServer = false;
        }

        /// <summary>
        /// Used for a test named on the command line; only the method name is set.
        /// </summary>
        public TestConfiguration(string methodNameToExecute)
        {
            this.MethodNameToExecute = methodNameToExecute;
        }

        [JsonProperty]
        public bool DisableAIHttpServer { private set; get; }

        [JsonProperty]
        public string MethodNameToExecute { private set; get; }

        [JsonProperty]
        public Diagnostics.LogFormat LogFormat { private set; get; }

        [JsonIgnore]
        public TestResult TestResult { set; get; }
    }
}
