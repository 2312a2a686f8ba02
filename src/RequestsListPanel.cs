/*
 * Lets the player arm an attack or defend coordination request from a pair of toggles, and keeps
 * those toggles in step with the game cursor. A click makes the toggles mutually exclusive. It
 * then switches the cursor to a CoordinationRequestCursor carrying the request type, or, when the
 * toggle goes off, hands an active request cursor back to the galaxy cursor. When the cursor
 * changes to anything other than a request cursor, every toggle is turned off.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class RequestsListPanel : GuiPanel
{
	public AgeControlToggle[] Toggles;

	public AgeTransform AttackRequestToggle;

	public AgeTransform DefendRequestToggle;

	private ICoordinationRequestRepositoryService requestService;

	private ICursorService privateCursorService;

	/// <summary>
	/// Assigning moves the CursorChanged subscription from the old service to the new one, so
	/// setting null in OnGameReleasing detaches the handler.
	/// </summary>
	public ICursorService CursorService
	{
		get
		{
			return privateCursorService;
		}
		set
		{
			if (privateCursorService != null)
			{
				privateCursorService.CursorChanged -= PrivateCursorService_CursorChanged;
			}
			privateCursorService = value;
			if (privateCursorService != null)
			{
				privateCursorService.CursorChanged += PrivateCursorService_CursorChanged;
			}
		}
	}

	public void OnGameCreated()
	{
		requestService = Services.GetService<ICoordinationRequestRepositoryService>();
		Gui.AssertNotNull(requestService);
		CursorService = Services.GetService<ICursorService>();
		Gui.AssertNotNull(CursorService);
	}

	public void OnGameReleasing()
	{
		requestService = null;
		CursorService = null;
	}

	public void OnToggleAttackCb(GameObject obj)
	{
		AgeControlToggle clickedToggle = obj.GetComponent<AgeControlToggle>();
		ChangeStateToggles(clickedToggle);
		// requestService serves here only as a sign that the game is live: before OnGameCreated or
		// after OnGameReleasing, a click changes the toggles but not the cursor.
		if (requestService != null)
		{
			HandleCursorRequest(clickedToggle.State, CoordinationRequest.CoordinationRequestType.Attack);
		}
	}

	public void OnToggleDefendCb(GameObject obj)
	{
		AgeControlToggle clickedToggle = obj.GetComponent<AgeControlToggle>();
		ChangeStateToggles(clickedToggle);
		if (requestService != null)
		{
			HandleCursorRequest(clickedToggle.State, CoordinationRequest.CoordinationRequestType.Defend);
		}
	}

	public void ResetToggles()
	{
		for (int i = 0; i < Toggles.Length; i++)
		{
			if (Toggles[i].State)
			{
				Toggles[i].State = !Toggles[i].State;
			}
		}
	}

	public void ChangeEnableToggles(bool enable)
	{
		for (int i = 0; i < Toggles.Length; i++)
		{
			if (Toggles[i].Enable != enable)
			{
				Toggles[i].Enable = enable;
			}
		}
	}

	public void BuildToggleTooltips()
	{
		EndTurnWindow endTurnWindow = Gui.GuiService.GetWindow<EndTurnWindow>(true);
		Gui.AssertNotNull(endTurnWindow);
		CoordinationRequestLabelsWindow requestLabelsWindow = Gui.GuiService.GetWindow<CoordinationRequestLabelsWindow>(true);
		Gui.AssertNotNull(requestLabelsWindow);
		// Reasons add up: a player outside any alliance who has a screen open gets two failure
		// entries, formatted together into one text.
		List<FailureInfo> failureInfos = new List<FailureInfo>();
		if (!endTurnWindow.IsPlayerInAlliance)
		{
			FailureInfo.Add(FailureFlags.RequestEmpireNotInAnAlliance, failureInfos);
		}
		if (endTurnWindow.GuiGameWindowService.Target.IsAnyScreenVisible)
		{
			FailureInfo.Add(FailureFlags.RequestNotInGalaxyView, failureInfos);
		}
		// This runs only when no screen is visible, so at most one RequestNotInGalaxyView entry is
		// added: either a screen is open or the current layer cannot show requests.
		if (!endTurnWindow.GuiGameWindowService.Target.IsAnyScreenVisible && !requestLabelsWindow.CanShowRequestsDependingOnLayer(endTurnWindow.LayerService.LayerDescriptorCurrent))
		{
			FailureInfo.Add(FailureFlags.RequestNotInGalaxyView, failureInfos);
		}
		// Any failure puts the same failure text on both tooltips; otherwise each toggle gets its
		// own localized description.
		if (failureInfos.Count > 0)
		{
			string failureText = Gui.FormatFailureInfos(failureInfos);
			AttackRequestToggle.AgeTooltip.Content = failureText;
			DefendRequestToggle.AgeTooltip.Content = failureText;
		}
		else
		{
			AttackRequestToggle.AgeTooltip.Content = Gui.Localize("%CoordinationToolsButtonRequestsAttackTooltip");
			DefendRequestToggle.AgeTooltip.Content = Gui.Localize("%CoordinationToolsButtonRequestsDefendTooltip");
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		RefreshNow();
	}

	protected override void Refresh()
	{
		base.Refresh();
	}

	private void ChangeStateToggles(AgeControlToggle toggleClicked)
	{
		// Acts only when the clicked toggle is now on, and then sets every other toggle off.
		// Turning a toggle off leaves the others untouched, and a null toggle does nothing.
		if (toggleClicked != null)
		{
			for (int i = 0; i < Toggles.Length; i++)
			{
				if (Toggles[i] != toggleClicked && toggleClicked.State)
				{
					Toggles[i].State = !toggleClicked.State;
				}
			}
		}
	}

	private void HandleCursorRequest(bool buttonState, CoordinationRequest.CoordinationRequestType requestType)
	{
		// On installs a request cursor. Off reverts the cursor only if it is currently a
		// CoordinationRequestCursor, so any other cursor is left alone.
		if (buttonState)
		{
			ChangeCursorRequestType(requestType);
		}
		else
		{
			ResetCursorRequestType();
		}
	}

	private void ChangeCursorRequestType(CoordinationRequest.CoordinationRequestType requestType)
	{
		if (CursorService != null)
		{
			CursorService.ChangeCursor(typeof(CoordinationRequestCursor), new object[1] { requestType });
		}
	}

	private void ResetCursorRequestType()
	{
		if (CursorService != null && CursorService.CurrentCursor is CoordinationRequestCursor)
		{
			((CoordinationRequestCursor)CursorService.CurrentCursor).SwitchToGalaxyCursor();
		}
	}

	private void PrivateCursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		// This is an exact type comparison. Any other cursor, including the one reached through
		// SwitchToGalaxyCursor, clears the toggles so that none stays on without a request cursor.
		if (CursorService.CurrentCursor.GetType() != typeof(CoordinationRequestCursor))
		{
			ResetToggles();
		}
	}
}
