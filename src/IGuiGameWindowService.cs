/*
 * A service contract for the game window. It exposes the player empire, the focused node and
 * planet, the galaxy view level, the client state type, and many flags for visibility, battle and
 * scan view. Its methods change the view level, focus on a location, toggle scan view and refresh.
 * Three events report changes in screen visibility, scan view switches and changes in saving
 * status.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IGuiGameWindowService : IService
{
	event EventHandler ScreenVisibilityChanged;

	event EventHandler<ScanViewSwitchedEventArgs> ScanViewSwitched;

	event EventHandler SavingStatusChanged;

	Empire PlayerEmpire
	{
		get;
	}

	GameNode FocusedGameNode
	{
		get;
		set;
	}

	StarSystemNode FocusedStarSystemNode
	{
		get;
	}

	Planet FocusedPlanet
	{
		get;
		set;
	}

	GalaxyViewLevel CurrentGalaxyViewLevel
	{
		get;
	}

	Type CurrentGameClientStateType
	{
		get;
		set;
	}

	bool GameReady
	{
		get;
	}

	bool GuiWindowsLoaded
	{
		get;
	}

	bool IsAnyScreenVisible
	{
		get;
	}

	bool IsAnyNotificationVisible
	{
		get;
	}

	bool IsAnyModalVisible
	{
		get;
	}

	bool IsInLoadingWindow
	{
		get;
	}

	bool IsInBattle
	{
		get;
	}

	bool IsInScanView
	{
		get;
	}

	bool IsInNormalView
	{
		get;
	}

	bool IsInGalaxyScanView
	{
		get;
	}

	bool CanToggleScanView
	{
		get;
	}

	bool CanEndTurnByShortcut
	{
		get;
	}

	bool IsSaving
	{
		get;
		set;
	}

	/// <summary>
	/// Readiness can be checked for the current client state or for any given state type.
	/// </summary>
	bool IsCurrentClientStateReady();

	bool IsClientStateReady(Type stateType);

	void DisableNotificationAutoPopupUntilNextGalaxyViewLevelChange();

	void SetGalaxyViewLevel(GalaxyViewLevel galaxyViewLevel, float transitionDuration);

	/// <summary>
	/// The two overloads request the overview level, focused either on an entity with a galaxy
	/// position or on a world position.
	/// </summary>
	void RequestGalaxyOverviewViewLevel(IGameEntityWithGalaxyPosition entityToFocus);

	void RequestGalaxyOverviewViewLevel(UnityEngine.Vector3 transformToFocusOn);

	void RequestStarSystemManagementViewLevel(GameEntityGUID starSystemNodeGUID);

	void ShowQuestLocation(Quest quest, QuestStep step);

	void ToggleScanView();

	GuiModalWindow GetFirstVisibleModalWindow();

	void DisableButtonIfSavingOrNotReady(AgeTransform button, string tooltipContent, bool previouslyEnabled = true);

	void ManualRefresh();
}
