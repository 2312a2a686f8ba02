/*
 * Builds a three-item in-game menu. Load gives each item a localized title and a button that calls
 * back by method name. OnBeginShow enables Save only when saving is allowed, and Load only when a
 * last save exists. Each callback hides the window before acting.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// The in-game menu opened from the end-turn window: a menu item each saves the game, loads the
/// last save or quits.
/// </summary>
public class GameMenuModalWindow : GuiModalWindow
{
	public GameMenuItem SaveItem;

	public GameMenuItem LoadItem;

	public GameMenuItem QuitItem;

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.SetUp(this.SaveItem, "%GameMenuSaveTitle", "OnSaveCb");
		this.SetUp(this.LoadItem, "%GameMenuLoadLastSaveTitle", "OnLoadCb");
		this.SetUp(this.QuitItem, "%GameMenuQuitTitle", "OnQuitCb");
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		StaticString failureFlag;
		// Checked again on every show, because both conditions can change between openings; the
		// failure reason is discarded.
		this.SaveItem.ButtonAgeTransform.Enable = Gui.CanSave(out failureFlag);
		this.LoadItem.ButtonAgeTransform.Enable = MainMenuScreen.GetLastSave() != null;
	}

	private void SetUp(GameMenuItem item, string title, string method)
	{
		// Reuses the item's existing button component and adds one only when none is found.
		AgeControlButton button = item.ButtonAgeTransform.GetComponent<AgeControlButton>() ?? item.ButtonAgeTransform.gameObject.AddComponent<AgeControlButton>();
		button.OnActivateObject = this.gameObject;
		button.OnActivateMethod = method;
		item.LabelRight.Text = Gui.Localize(title);
		item.ShowRightLabel();
	}

	private void OnSaveCb(GameObject control)
	{
		this.Hide(false);
		Gui.GuiService.DoQuickSave();
	}

	private void OnLoadCb(GameObject control)
	{
		GameSaveDescriptor gameSaveDescriptor = MainMenuScreen.GetLastSave();
		StaticString failureFlag;
		this.Hide(false);
		// The last save is looked up again here. The window is already hidden, so a failed check
		// just closes the menu.
		if (gameSaveDescriptor != null && Gui.CanLoad(out failureFlag))
		{
			Services.GetService<IGameSerializationService>().LoadGame(gameSaveDescriptor);
		}
	}

	private void OnQuitCb(GameObject control)
	{
		this.Hide(false);
		Cyrotor.Unity.Framework.Application.Quit();
	}
}
