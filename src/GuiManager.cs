/*
 * Holds the game's GUI. It wraps a framework GUI service that owns the windows and forwards
 * showing, hiding and lookups to it. It keeps user options in the application registry, with a
 * default for each, and builds message boxes, rename prompts and quick save or load requests.
 * BindServices must run first: it parents the windows to this object, registers this manager and
 * the game window service under their interfaces, and hooks that service to game changes. After
 * that, Update drives the game window service each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// The game's GUI manager: its windows (kept by the framework's GUI service), message boxes,
/// failure infos, quick save and the GUI's user options (kept in the registry under UserOptions/);
/// it registers the GUI service, the GUI options service and the game window service.
/// Registers names the registry paths of the GUI's user options.
/// </summary>
public class GuiManager : Manager, IGuiService, IGuiOptionsService
{
	/// <summary>
	/// Owns every window; every window query and every show or hide call below passes through it.
	/// </summary>
	private readonly Cyrotor.Unity.Gui.GuiService windows = new Cyrotor.Unity.Gui.GuiService();

	/// <summary>
	/// Set in BindServices and null until then, which Update checks.
	/// </summary>
	private GuiGameWindowService guiGameWindowService;

	public event EventHandler<FailureInfosEventArgs> OverlayFailureInfosChanged;

	public event EventHandler<OptionChangedEventArgs> OptionChanged;

	/// <summary>
	/// Each option getter falls back to the default written here when nothing is stored, and each
	/// setter raises OptionChanged after writing.
	/// </summary>
	public string UserInterfaceSize
	{
		get { return this.GetOption("UserInterfaceSize", "Adaptive"); }
		set { this.SetOption("UserInterfaceSize", value); }
	}

	public float CustomInterfaceScale
	{
		get { return this.GetOption("CustomInterfaceScale", 1f); }
		set { this.SetOption("CustomInterfaceScale", value); }
	}

	public string EmpireColorPalette
	{
		get { return this.GetOption("EmpireColorPalette", "Default"); }
		set { this.SetOption("EmpireColorPalette", value); }
	}

	public float TooltipDisplayDelay
	{
		get { return this.GetOption("TooltipDisplayDelay", 0.3f); }
		set { this.SetOption("TooltipDisplayDelay", value); }
	}

	public string TooltipDetail
	{
		get { return this.GetOption("TooltipDetail", "Progressive"); }
		set { this.SetOption("TooltipDetail", value); }
	}

	public float ProgressiveTooltipDelay
	{
		get { return this.GetOption("ProgressiveTooltipDelay", 3f); }
		set { this.SetOption("ProgressiveTooltipDelay", value); }
	}

	public bool DisplayResearchKey
	{
		get { return this.GetOption("DisplayResearchKey", false); }
		set { this.SetOption("DisplayResearchKey", value); }
	}

	public bool ExpandSystemPanels
	{
		get { return this.GetOption("ExpandSystemPanels", false); }
		set { this.SetOption("ExpandSystemPanels", value); }
	}

	public bool ExpandFleetPanels
	{
		get { return this.GetOption("ExpandFleetPanels", false); }
		set { this.SetOption("ExpandFleetPanels", value); }
	}

	public bool DisplayRealTimeClock
	{
		get { return this.GetOption("DisplayRealTimeClock", true); }
		set { this.SetOption("DisplayRealTimeClock", value); }
	}

	public string RealTimeClockFormat
	{
		get { return this.GetOption("RealTimeClockFormat", "Default"); }
		set { this.SetOption("RealTimeClockFormat", value); }
	}

	public bool EnableRazerChroma
	{
		get { return this.GetOption("EnableRazerChroma", false); }
		set { this.SetOption("EnableRazerChroma", value); }
	}

	public DraggableItem ActiveDraggableItem { get; set; }

	public List<Color> EmpireColors
	{
		get
		{
			// A new list on each call, so a caller may change it without touching the colors it
			// came from.
			return new List<Color>(Gui.GetVisibleEmpireColors());
		}
	}

	public bool ModdingDisclaimerAcknowledged { get; set; }

	/// <summary>
	/// Loaded, UseDirtyFlag and both debug flags are read straight from the framework service on
	/// each access.
	/// </summary>
	public bool Loaded
	{
		get
		{
			return this.windows.Loaded;
		}
	}

	public bool UseDirtyFlag
	{
		get
		{
			return this.windows.UseDirtyFlag;
		}
	}

	public bool DebugMode
	{
		get
		{
			return this.windows.DebugMode;
		}
	}

	public bool DebugFullControlEnabled
	{
		get
		{
			return this.windows.DebugFullControlEnabled;
		}
	}

	public IEnumerable<Cyrotor.Unity.Gui.GuiWindow> Windows
	{
		get
		{
			return this.windows.Windows;
		}
	}

	/// <summary>
	/// Handlers are attached to the framework service itself, so they hear every window it creates,
	/// including those made before the game window service is created.
	/// </summary>
	public event Action<Cyrotor.Unity.Gui.GuiWindow> WindowCreated
	{
		add
		{
			this.windows.WindowCreated += value;
		}
		remove
		{
			this.windows.WindowCreated -= value;
		}
	}

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		this.windows.Parent = this.transform;
		// The hacking operation prompt's duration component, art that is not here: a blank placeholder holding the component.
		GameObject validation = new GameObject("HackingOperationValidationComponent");
		validation.AddComponent<AgeTransform>();
		GuiPrefab.Fill(validation.AddComponent<HackingOperationValidationComponent>());
		Resources.Add("Prefabs/Gui/HackingOperationValidationComponent", validation);
		// This manager is registered under both the game's and the framework's GUI service
		// interfaces, so callers of either reach the same windows.
		Services.AddService<IGuiService>(this);
		Services.AddService<Cyrotor.Unity.Gui.IGuiService>(this);
		Services.AddService<IGuiOptionsService>(this);
		Services.AddService<IChromaService>(new ChromaService());
		Services.AddService<IGuiSelectedGarrisonsRepositoryService>(new GuiSelectedGarrisonsRepositoryService());
		// The game window service subscribes to WindowCreated in its constructor, so it has to be
		// built after the window service exists; it is then registered under two interfaces.
		this.guiGameWindowService = new GuiGameWindowService(this);
		Services.AddService<IGuiGameWindowService>(this.guiGameWindowService);
		Services.AddService<ILayerService>(this.guiGameWindowService);
		// Game changes reach the game window service only once the game service is bound; a
		// created game is only flagged there and acted on in its next Update, while a releasing
		// game is handled at once.
		yield return base.BindService<IGameService>(delegate(IGameService service)
		{
			service.GameChange += this.guiGameWindowService.GameService_GameChange;
		});
	}

	/// <summary>
	/// Called each frame; before BindServices has made the game window service, it does nothing.
	/// </summary>
	protected virtual void Update()
	{
		if (this.guiGameWindowService != null)
		{
			this.guiGameWindowService.Update();
		}
	}

	public T GetWindow<T>(bool creates = true) where T : Cyrotor.Unity.Gui.GuiWindow
	{
		return this.windows.GetWindow<T>(creates);
	}

	public Cyrotor.Unity.Gui.GuiWindow GetWindow(Type windowType)
	{
		// Closes the generic GetWindow overload over a type known only at run time, always passing
		// true so a missing window is created. An exception thrown inside arrives wrapped in a
		// TargetInvocationException.
		return (Cyrotor.Unity.Gui.GuiWindow)typeof(GuiManager).GetMethod("GetWindow", new Type[] { typeof(bool) }).MakeGenericMethod(windowType).Invoke(this, new object[] { true });
	}

	public Cyrotor.Unity.Gui.GuiWindow GetWindow(string windowName)
	{
		return this.windows.GetWindow(windowName);
	}

	public void ShowWindow<T>(bool instant = false) where T : Cyrotor.Unity.Gui.GuiWindow
	{
		this.windows.ShowWindow<T>(instant);
	}

	public void ShowWindow(Cyrotor.Unity.Gui.GuiWindow window, bool instant = false)
	{
		this.windows.ShowWindow(window, instant);
	}

	public void HideWindow<T>(bool instant = false) where T : Cyrotor.Unity.Gui.GuiWindow
	{
		this.windows.HideWindow<T>(instant);
	}

	public void HideWindow(Cyrotor.Unity.Gui.GuiWindow window, bool instant = false, bool notify = true)
	{
		this.windows.HideWindow(window, instant, notify);
	}

	public void HideWindow(string windowName, bool instant = false)
	{
		this.windows.HideWindow(windowName, instant);
	}

	public AgeModifierSetTemplate FindModifierSetTemplate(StaticString templateName)
	{
		return this.windows.FindModifierSetTemplate(templateName);
	}

	// No mouse cursor is drawn here.
	public bool ChangeMouseCursor(StaticString cursorName)
	{
		return false;
	}

	// No movie is played here: the element has no texture to hand on.
	public void LoadMovieTexture(GuiElement guiElement, StaticString size, Action<Texture> action)
	{
	}

	/// <summary>
	/// Without a chat client service the message is dropped without a log.
	/// </summary>
	public void SendMessageToChat(string message, ChatMessageOption option = ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal)
	{
		IChatClientService chatClientService = Services.GetService<IChatClientService>();
		if (chatClientService != null)
		{
			chatClientService.PostMessage(new ChatMessage(message, option));
		}
	}

	public void ShowMessage(string message, MessageBoxType type, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle", string alternativeTitle = null)
	{
		// The localized title and message are logged before the box is shown; the box itself gets
		// the unlocalized keys.
		Diagnostics.Log("[Gui] {0}: {1}", Gui.Localize(title), Gui.Localize(message));
		// A timeout of 0 is passed, as ShowMessageNonBlocking does, so only ShowMessageWithTimeout
		// sends a duration.
		this.ShowMessageBox(message, type, 0, eventHandler, title, validateTitle, cancelTitle);
	}

	public void ShowMessageWithTimeout(string message, MessageBoxType type, int timeoutDuration, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle")
	{
		this.ShowMessageBox(message, type, timeoutDuration, eventHandler, title, validateTitle, cancelTitle);
	}

	public void ShowMessageNonBlocking(string message, MessageBoxType type, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle")
	{
		this.ShowMessageBox(message, type, 0, eventHandler, title, validateTitle, cancelTitle);
	}

	public void ShowErrorMessageWithG2GButton(string message, bool delayed = false)
	{
		// Shown as a WARNING box with the error title and no result handler.
		this.ShowMessageNonBlocking(message, MessageBoxType.WARNING, null, "%MessageBoxErrorTitle", "%MessageBoxValidateTitle", null);
	}

	public void RequestNewName(string message, string originalName, int maxChars, RenameModalWindow.RenameInputChanged onInputChanged, RenameModalWindow.RenameInputValidated onValidated)
	{
		// The rename window is created if missing and bound before it is shown, so it opens with
		// the message, name, length limit and callbacks in place.
		RenameModalWindow window = this.GetWindow<RenameModalWindow>(true);
		window.Bind(message, originalName, maxChars, onInputChanged, onValidated);
		this.ShowWindow(window, false);
	}

	public void ShowError(string logFlags, string logMessage, string stackTrace, LogType logType)
	{
		// Errors are only logged, with flags, message and stack trace; no window is opened.
		Diagnostics.LogError("[{0}] {1}\n{2}", logFlags, logMessage, stackTrace);
	}

	public void ShowAllAgeScreensBehind(IAgeScreen screen)
	{
		// Every window whose transform lies on a screen other than the given one counts as behind
		// it. Showing restores each window's own Shown state instead of forcing it visible.
		foreach (Cyrotor.Unity.Gui.GuiWindow window in this.WindowsBehind(screen))
		{
			window.AgeTransform.Visible = window.Shown;
		}
	}

	public void HideAllAgeScreensBehind(IAgeScreen screen)
	{
		foreach (Cyrotor.Unity.Gui.GuiWindow window in this.WindowsBehind(screen))
		{
			// Only the transform's visibility is cleared; Shown is left as it was, which is what
			// the show call above restores.
			window.AgeTransform.Visible = false;
		}
	}

	public void EnableAllAgeScreensBehind(IAgeScreen screen)
	{
		foreach (Cyrotor.Unity.Gui.GuiWindow window in this.WindowsBehind(screen))
		{
			// Enable and Disable set every such window's transform alike, whatever it held before.
			window.AgeTransform.Enable = true;
		}
	}

	public void DisableAllAgeScreensBehind(IAgeScreen screen)
	{
		foreach (Cyrotor.Unity.Gui.GuiWindow window in this.WindowsBehind(screen))
		{
			window.AgeTransform.Enable = false;
		}
	}

	public void HideAllModalWindows(bool instant = false)
	{
		// A copy is walked, so hiding windows cannot disturb the enumeration of the service's
		// collection.
		foreach (Cyrotor.Unity.Gui.GuiWindow window in new List<Cyrotor.Unity.Gui.GuiWindow>(this.windows.Windows))
		{
			if (window is GuiModalWindow && window.Shown)
			{
				this.HideWindow(window, instant, true);
			}
		}
	}

	public void ClearFailureInfos()
	{
		// Sends a null message and a null list through the same event that carries real infos.
		this.SetFailureInfos(null, null);
	}

	public void SetFailureInfos(List<FailureInfo> failureInfos)
	{
		this.SetFailureInfos(null, failureInfos);
	}

	public void SetFailureInfos(string message, List<FailureInfo> failureInfos)
	{
		// Nothing is stored here; with no listener the infos are dropped.
		if (this.OverlayFailureInfosChanged != null)
		{
			this.OverlayFailureInfosChanged(this, new FailureInfosEventArgs(message, failureInfos));
		}
	}

	public void DoQuickSave()
	{
		StaticString failureFlag;
		IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
		// The check comes before IsSaving is raised, so a refused save changes no state and its
		// flag is only logged.
		if (!Gui.CanSave(out failureFlag))
		{
			Diagnostics.LogWarning("Quick save refused: {0}.", failureFlag);
			return;
		}
		// IsSaving is raised before SaveGame and lowered in both the success and the failure
		// callback, so ending the turn by shortcut and the client state stay blocked while the
		// save runs.
		Gui.GuiGameWindowService.IsSaving = true;
		gameSerializationService.SaveGame("%QuickSaveFileName", "QuickSave", GameSaveOptions.None, delegate(string fileName)
		{
			Gui.GuiGameWindowService.IsSaving = false;
		}, delegate(Exception exception)
		{
			Gui.GuiGameWindowService.IsSaving = false;
			Diagnostics.LogError("Quick save failed: {0}", exception.Message);
		});
	}

	public void DoQuickLoad()
	{
		StaticString failureFlag;
		IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
		// The quick save is looked up by the same name SaveGame writes under; without a service
		// the descriptor is null and the load is refused.
		GameSaveDescriptor gameSaveDescriptor = (gameSerializationService != null) ? gameSerializationService.RetrieveGameSaveDescriptor("QuickSave") : null;
		if (!Gui.CanLoad(out failureFlag) || gameSaveDescriptor == null)
		{
			// When both checks fail, the log reports the missing save rather than the flag.
			Diagnostics.LogWarning("Quick load refused: {0}.", (gameSaveDescriptor == null) ? "no quick save" : failureFlag.ToString());
			return;
		}
		gameSerializationService.LoadGame(gameSaveDescriptor);
	}

	private T GetOption<T>(string name, T defaultValue)
	{
		// The key is UserOptions/ plus the option name, for example
		// UserOptions/TooltipDisplayDelay, which reads 0.3 when nothing is stored.
		return Cyrotor.Unity.Framework.Application.Registry.GetValue<T>("UserOptions/" + name, defaultValue);
	}

	private void SetOption<T>(string name, T value)
	{
		// The full path is built once and used for both the write and the event, so listeners can
		// compare it with the paths in Registers.
		StaticString path = "UserOptions/" + name;
		Cyrotor.Unity.Framework.Application.Registry.SetValue<T>(path, value);
		if (this.OptionChanged != null)
		{
			this.OptionChanged(this, new OptionChangedEventArgs(path));
		}
	}

	private void ShowMessageBox(string message, MessageBoxType type, int timeoutDuration, MessageBoxResultEventArgs.EventHandler eventHandler, string title, string validateTitle, string cancelTitle)
	{
		// Every message variant fills the window GetWindow returns, creating it if missing, and
		// shows it only after all fields are set.
		MessageBoxNonBlockingWindow window = this.GetWindow<MessageBoxNonBlockingWindow>(true);
		window.Message = message;
		window.Type = type;
		window.TimeoutDuration = timeoutDuration;
		window.ActiveEventHandler = eventHandler;
		window.Title = title;
		window.ValidateTitle = validateTitle;
		window.CancelTitle = cancelTitle;
		this.ShowWindow(window, false);
	}

	private IEnumerable<Cyrotor.Unity.Gui.GuiWindow> WindowsBehind(IAgeScreen screen)
	{
		// A list is built rather than yielded, so the callers above change visibility only after
		// the window collection has been fully enumerated.
		List<Cyrotor.Unity.Gui.GuiWindow> behind = new List<Cyrotor.Unity.Gui.GuiWindow>();
		foreach (Cyrotor.Unity.Gui.GuiWindow window in this.windows.Windows)
		{
			if (window.AgeTransform.Screen != screen)
			{
				behind.Add(window);
			}
		}
		return behind;
	}

	/// <summary>
	/// These paths match what SetOption builds for the same option names, so OptionChanged
	/// listeners can compare against them.
	/// </summary>
	public static class Registers
	{
		public static readonly StaticString DisplayRealTimeClock = "UserOptions/DisplayRealTimeClock";

		public static readonly StaticString RealTimeClockFormat = "UserOptions/RealTimeClockFormat";
	}
}
