/*
 * Chat window that hands its input, load, game and show/hide lifecycle to a single chat panel, in
 * the order that base calls require.
 */
using Cyrotor;
using Cyrotor.Unity.Input;
using System.Collections;

public class InGameChatWindow : GuiWindow, IInputHandler
{
	public InGameChatPanel InGameChatPanel;

	/// <summary>
	/// Input counts as handled only when the chat panel handles it.
	/// </summary>
	public bool HandleInput(StaticString inputAction)
	{
		if (InGameChatPanel.HandleInput(inputAction))
		{
			return true;
		}
		return false;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		InGameChatPanel.Load();
	}

	/// <summary>
	/// Unloads the panel, then the base window.
	/// </summary>
	protected override void Unload()
	{
		InGameChatPanel.Unload();
		base.Unload();
	}

	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		InGameChatPanel.OnGameCreated();
	}

	protected override void OnGameReleasing()
	{
		InGameChatPanel.OnGameReleasing();
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		InGameChatPanel.Show();
	}

	protected override void OnBeginHide(bool instant)
	{
		// The panel is hidden only if it is shown, and before the base hide begins.
		if (InGameChatPanel.Shown)
		{
			InGameChatPanel.Hide();
		}
		base.OnBeginHide(instant);
	}
}
