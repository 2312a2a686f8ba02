/*
 * Extends the framework GUI service with game-level interface calls. These cover blocking, timed
 * and non-blocking message boxes, chat output, rename prompts and error display. They also show,
 * hide, enable or disable the screens behind a given one, set failure-info overlays with a change
 * event, change the cursor, load movie textures, and quick save and load.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using Cyrotor;
using UnityEngine;
using Cyrotor.Unity.Gui;

/// <summary>
/// The base is fully qualified because this global-namespace interface is also named IGuiService.
/// Left bare, the name would resolve to this interface itself and form a cyclic base.
/// </summary>
public interface IGuiService : Cyrotor.Unity.Gui.IGuiService, IService
{
	event EventHandler<FailureInfosEventArgs> OverlayFailureInfosChanged;

	DraggableItem ActiveDraggableItem
	{
		get;
		set;
	}

	List<Color> EmpireColors
	{
		get;
	}

	bool ModdingDisclaimerAcknowledged
	{
		get;
		set;
	}

	bool ChangeMouseCursor(StaticString cursorName);

	void LoadMovieTexture(GuiElement guiElement, StaticString size, Action<Texture> action);

	/// <summary>
	/// The default joins two ChatMessageOption values with |, so that enum is combined as flags.
	/// </summary>
	void SendMessageToChat(String message, ChatMessageOption option = ChatMessageOption.TypeSystem | ChatMessageOption.ScopeLocal);

	/// <summary>
	/// The default titles are strings that start with '%'. Of the three message-box calls, only
	/// this one takes alternativeTitle, which defaults to null.
	/// </summary>
	void ShowMessage(String message, MessageBoxType type, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle", string alternativeTitle = null);

	void ShowMessageWithTimeout(String message, MessageBoxType type, Int32 timeoutDuration, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle");

	void ShowMessageNonBlocking(String message, MessageBoxType type, MessageBoxResultEventArgs.EventHandler eventHandler, string title = "%MessageBoxConfirmationTitle", string validateTitle = "%MessageBoxValidateTitle", string cancelTitle = "%MessageBoxCancelTitle");

	void ShowErrorMessageWithG2GButton(String message, bool delayed = false);

    void RequestNewName(String message, String originalName, int maxChars, RenameModalWindow.RenameInputChanged onInputChanged, RenameModalWindow.RenameInputValidated onValidated);

	void ShowError(String logFlags, String logMessage, String stackTrace, LogType logType);

	void ShowAllAgeScreensBehind(IAgeScreen screen);

	void HideAllAgeScreensBehind(IAgeScreen screen);

	void EnableAllAgeScreensBehind(IAgeScreen screen);

	void DisableAllAgeScreensBehind(IAgeScreen screen);

	void HideAllModalWindows(bool instant = false);

	void ClearFailureInfos();

	void SetFailureInfos(List<FailureInfo> failureInfos);

	/// <summary>
	/// An overload of SetFailureInfos that also takes a message string.
	/// </summary>
	void SetFailureInfos(String message, List<FailureInfo> failureInfos);

	void DoQuickSave();

	void DoQuickLoad();
}
