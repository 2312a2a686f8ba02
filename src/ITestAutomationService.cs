/*
 * Service for scripted tests in which every member except the two bool ones returns an
 * IEnumerator. A test therefore runs each step as a coroutine, for example with yield return, and
 * the step is done when enumeration ends. Steps cover waiting on services, windows and turns,
 * lobby and session control, settings and factions, saves, screenshots, AI control and auto turns.
 */
using System.Collections;
using Cyrotor.Unity.Framework;

public interface ITestAutomationService : IService
{
	bool DisableAIHttpServer { get; }

	IEnumerator WaitUntilReady();

	IEnumerator WaitForService<T>() where T : class, IService;
	
	IEnumerator WaitForWindow(string screenName);

	IEnumerator WaitForWindowHide(string screenName);

	IEnumerator OpenWindow(string screenName);

	IEnumerator HideWindow(string screenName);

	IEnumerator LoadLastSave();

	IEnumerator OpenLobbyAndWatchSessionOpening(SessionMode sessionMode, bool autoStart);

	IEnumerator SetDefaultGameSettings();

	IEnumerator SetGameSetting(string settingRegistryPath, string settingValue);

	IEnumerator SetGameOption(string optionRegistryPath, string optionValue);

	IEnumerator SetSlotFaction(int slotNumber, string factionName);

	IEnumerator StartSession();

	IEnumerator CloseSession();

	IEnumerator QuickSave();

	IEnumerator QuickLoad();

	IEnumerator CaptureScreenshot(string filePath);

	IEnumerator WaitForMainTurnAndSkipCutscene();

	IEnumerator WaitForMainTurn();

	IEnumerator ActivateAllAIs(bool state);

	IEnumerator ActivateAIOnSlot(int slotNumber, bool state);

	IEnumerator SwitchToEmpire(int empireIndex);

	IEnumerator LaunchAutoTurn(int turnsNumber, float turnDuration);

	IEnumerator ApplicationQuit();

	/// <summary>
	/// A plain boolean check rather than a coroutine step, so a test can poll it directly between
	/// steps.
	/// </summary>
	bool IsGameEnded();
}
