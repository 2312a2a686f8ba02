/*
 * Chat panel that shows messages from the chat client service as ChatLine children and posts what
 * the user types. Load takes weak references to the session and chat services, and their setters
 * move the event subscriptions, so the nulls assigned in Unload detach both handlers. Lines
 * leaving the display go to chatLinesPool, and AddLine reuses them before instantiating new ones.
 * Session end, or joining as a client, clears the lines. In this class only "/clear" is recorded
 * in the command history, which the up and down arrow keys step through.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChatPanel : GuiPanel, IInputHandler
{
	public Transform ChatLinePrefab;

	public AgeTransform ChatLinesTable;

	public AgeControlScrollView ChatLinesScrollView;

	public AgeControlTextField ChatTextField;

	protected const int MaxHistory = 50;

	protected string defaultContent;

	protected ChatLine lastLineAdded;

	protected ILobbySlotProvider lobbySlotProvider;

	protected List<ChatLine> chatLines = new List<ChatLine>();

	protected List<ChatLine> chatLinesPool = new List<ChatLine>();

	private List<string> previousCommands = new List<string>();

	/// <summary>
	/// Position in previousCommands; it equals Count after recording, one past the newest entry.
	/// </summary>
	private int commandsCarret;

	private Cyrotor.WeakReference<ISessionService> privateSessionService;

	private Cyrotor.WeakReference<IChatClientService> privateChatClientService;

	protected Cyrotor.WeakReference<ISessionService> SessionService
	{
		get
		{
			return this.privateSessionService;
		}
		set
		{
			// The old service is unsubscribed only while its target is still alive.
			if (this.privateSessionService != null && this.privateSessionService.Target != null)
			{
				this.privateSessionService.Target.SessionChange -= this.SessionService_SessionChange;
			}
			this.privateSessionService = value;
			if (this.privateSessionService != null && this.privateSessionService.Target != null)
			{
				this.privateSessionService.Target.SessionChange += this.SessionService_SessionChange;
			}
		}
	}

	protected Cyrotor.WeakReference<IChatClientService> ChatClientService
	{
		get
		{
			return this.privateChatClientService;
		}
		set
		{
			if (this.privateChatClientService != null && this.privateChatClientService.Target != null)
			{
				this.privateChatClientService.Target.OnChatMessageReceived -= this.ChatClientService_OnChatMessageReceived;
			}
			this.privateChatClientService = value;
			if (this.privateChatClientService != null && this.privateChatClientService.Target != null)
			{
				this.privateChatClientService.Target.OnChatMessageReceived += this.ChatClientService_OnChatMessageReceived;
			}
		}
	}

	public virtual bool CanHandleInput()
	{
		return true;
	}

	public virtual bool HandleInput(StaticString inputAction)
	{
		return false;
	}

	public override void Load()
	{
		base.Load();
		// The default content is empty, so the focus callback clears the field only when it is
		// already empty.
		this.defaultContent = string.Empty;
		this.ChatTextField.ReplaceInputText(this.defaultContent);
		this.ChatLinesTable.StrictVisibility = true;
		this.SessionService = Services.GetServiceWeakRef<ISessionService>();
		this.ChatClientService = Services.GetServiceWeakRef<IChatClientService>();
	}

	public override void Unload()
	{
		this.SessionService = null;
		this.ChatClientService = null;
		base.Unload();
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.ChatLinesTable.ArrangeChildren(true);
	}

	protected virtual void AddLine(ChatMessage message)
	{
		// Removal happens only once more than 50 lines exist, so the list grows to 51: with 50
		// lines nothing is removed and the new one makes 51; with 51, one is removed and one
		// added.
		if (this.chatLines.Count > 50)
		{
			this.RemoveOldestChatLine();
		}
		ChatLine chatLine;
		if (this.chatLinesPool.Count > 0)
		{
			// The most recently pooled line is reused first.
			chatLine = this.chatLinesPool[this.chatLinesPool.Count - 1];
			this.chatLinesPool.RemoveAt(this.chatLinesPool.Count - 1);
		}
		else
		{
			chatLine = this.ChatLinesTable.InstantiateChild<ChatLine>(this.ChatLinePrefab, "ChatLine");
		}
		this.chatLines.Add(chatLine);
		// Sibling indices are rewritten to match chatLines, so the table order follows arrival
		// order, while pooled lines sit after them.
		for (int i = 0; i < this.chatLines.Count; i++)
		{
			this.chatLines[i].transform.SetSiblingIndex(i);
		}
		chatLine.AgeTransform.ComputeExtents(0f, 0f);
		chatLine.MessageLabel.AgeTransform.ComputeExtents(0f, 0f);
		chatLine.Bind(message, this.lobbySlotProvider);
		// A line added while the panel is hidden is hidden too. A sound plays only for visible
		// lines that are not system messages.
		if (base.Shown)
		{
			chatLine.Show();
			this.ChatLinesTable.Sort();
			if ((message.Option & ChatMessageOption.TypeSystem) != ChatMessageOption.TypeSystem)
			{
				Gui.PlaySound(3638926890u);
			}
		}
		else
		{
			chatLine.Hide();
		}
	}

	protected ChatMessage SetMessageOptionFromTab(string messageString, ChatTab tab)
	{
		ChatMessage result = null;
		IPlayerRepositoryService service = Services.GetService<IPlayerRepositoryService>();
		Gui.AssertNotNull(service);
		// The tab types are compared exactly, so any tab type other than these two leaves the
		// result null. In both cases the sender is the player that controls the local empire.
		if (tab.GetType() == typeof(ChatTabAlliance))
		{
			result = new ChatMessage(service.GetPlayerByEmpireIndex(Gui.PlayerEmpire.Index).SteamID, null, messageString, ChatMessageOption.RecipientAlliance);
		}
		else if (tab.GetType() == typeof(ChatTab))
		{
			result = new ChatMessage(service.GetPlayerByEmpireIndex(Gui.PlayerEmpire.Index).SteamID, null, messageString, ChatMessageOption.RecipientGlobal);
		}
		return result;
	}

	protected virtual bool CanShowLineFromTab(ChatLine chatLine, ChatTab chatTab)
	{
		// An alliance message shown in an alliance-filtered tab appears only if its alliance is
		// the local empire's. Without the alliance service the method falls back to the flag test
		// below.
		if ((chatTab.MessageFilters & ChatMessageOption.RecipientAlliance) != ChatMessageOption.NoOption && (chatLine.ChatMessage.Option & ChatMessageOption.RecipientAlliance) != ChatMessageOption.NoOption && chatLine.AllianceMessage != null)
		{
			IAllianceRepositoryService service = Services.GetService<IAllianceRepositoryService>();
			if (service != null)
			{
				return service.FindAllianceOf(Gui.PlayerEmpire) == chatLine.AllianceMessage;
			}
		}
		return (chatTab.MessageFilters & chatLine.ChatMessage.Option) != ChatMessageOption.NoOption;
	}

	protected void ClearLines()
	{
		for (int i = 0; i < this.chatLines.Count; i++)
		{
			this.chatLines[i].Unbind();
			this.chatLines[i].Hide(true);
			// Pooled lines are moved past the 50 active positions so they stay behind the
			// displayed lines.
			this.chatLines[i].transform.SetSiblingIndex(50 + this.chatLinesPool.Count);
			this.chatLinesPool.Add(this.chatLines[i]);
		}
		this.chatLines.Clear();
	}

	protected virtual void OnTextFieldGainFocusCb(GameObject obj = null)
	{
		if (this.ChatTextField.Label.Text == this.defaultContent)
		{
			this.ChatTextField.ReplaceInputText(string.Empty);
		}
	}

	protected virtual void OnTextFieldLoseFocusCb(GameObject obj = null)
	{
	}

	protected virtual void OnTextFieldValidateCb(GameObject obj = null)
	{
		// Whitespace-only input counts as empty; it only removes focus, and only while the panel
		// is visible.
		string text = this.ChatTextField.Label.Text.Trim();
		if (string.IsNullOrEmpty(text))
		{
			if (base.Visible)
			{
				AgeManager.Instance.FocusedControl = null;
			}
			return;
		}
		string lowered = text.ToLower();
		// The comparison ignores case, so "/CLEAR" also clears. Any other text is posted and is
		// not added to the history.
		if (!(lowered == "/clear"))
		{
			ChatMessage message = new ChatMessage(text);
			this.ChatClientService.Target.PostMessage(message);
			this.ChatTextField.ReplaceInputText(string.Empty);
			return;
		}
		// The trimmed text is recorded with its original casing.
		this.RecordCommandInHistory(text);
		this.ClearLines();
		this.ChatTextField.ReplaceInputText(string.Empty);
	}

	protected virtual void OnTextFieldKeyDownCb(GameObject obj = null)
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			AgeManager.Instance.FocusedControl = null;
			return;
		}
		if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			this.OnHistoryUp();
			return;
		}
		if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			this.OnHistoryDown();
		}
	}

	protected virtual void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
	{
		if (e.Action == SessionChangeAction.End)
		{
			// The lines are cleared when a session ends and when a client session arrives, while
			// lobbySlotProvider follows each non-null session and is null when the session does
			// not provide lobby slots.
			this.ClearLines();
			return;
		}
		if (e.Session != null)
		{
			this.lobbySlotProvider = (e.Session as ILobbySlotProvider);
			if (e.Session.SessionMode == SessionMode.Client)
			{
				this.ClearLines();
			}
		}
	}

	protected virtual void ChatClientService_OnChatMessageReceived(object sender, ChatMessageReceivedEventArgs e)
	{
		// Exceptions are logged here so they do not reach the chat service's event dispatch.
		try
		{
			this.AddLine(e.Message);
			this.RefreshNow();
			// The layout is refreshed before scrolling so that the scroll reaches the newly added
			// line.
			this.ChatLinesScrollView.ResetDown();
		}
		catch (Exception exception)
		{
			Gui.LogException(exception);
		}
	}

	protected IEnumerator ActivateChatAtNextFrame()
	{
		// The validate target is assigned one frame after the coroutine starts.
		yield return null;
		this.ChatTextField.OnValidateObject = base.gameObject;
		yield break;
	}

	protected virtual void RemoveOldestChatLine()
	{
		this.chatLines[0].Unbind();
		this.chatLines[0].Hide(true);
		this.chatLines[0].transform.SetSiblingIndex(50 + this.chatLinesPool.Count);
		this.chatLinesPool.Add(this.chatLines[0]);
		this.chatLines.RemoveAt(0);
		for (int i = 0; i < this.chatLines.Count; i++)
		{
			this.chatLines[i].transform.SetSiblingIndex(i);
		}
	}

	protected void RecordCommandInHistory(string command)
	{
		// The oldest entry is dropped before the duplicate check. For example, with 50 entries and
		// a repeated command, one entry goes for the cap and one as the duplicate, leaving 49
		// after the add.
		if (this.previousCommands.Count >= 50)
		{
			this.previousCommands.RemoveAt(0);
		}
		for (int i = 0; i < this.previousCommands.Count; i++)
		{
			// A repeated command is moved to the end rather than stored twice.
			if (this.previousCommands[i] == command)
			{
				this.previousCommands.RemoveAt(i);
				break;
			}
		}
		this.previousCommands.Add(command);
		this.commandsCarret = this.previousCommands.Count;
	}

	private void OnHistoryUp()
	{
		// From a caret equal to Count, the first Up shows the newest command; it stops at index 0.
		if (this.commandsCarret > 0)
		{
			this.commandsCarret--;
			this.ChatTextField.ReplaceInputText(this.previousCommands[this.commandsCarret]);
		}
	}

	private void OnHistoryDown()
	{
		// Down stops at the newest entry and never returns to an empty field.
		if (this.commandsCarret < this.previousCommands.Count - 1)
		{
			this.commandsCarret++;
			this.ChatTextField.ReplaceInputText(this.previousCommands[this.commandsCarret]);
		}
	}
}
