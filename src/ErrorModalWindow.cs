/*
 * Shows an error message and its stack trace, with options to keep playing, copy a report to the
 * clipboard, or quit. The Message and StackTrace setters keep their backing fields and labels in
 * step, and a new stack trace scrolls its view back to the top.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor.Unity.Gui;

public class ErrorModalWindow : GuiModalWindow
{
	public AgePrimitiveLabel ErrorMessage;

	public AgeControlScrollView CallStackSW;

	public AgePrimitiveLabel CallStack;

	public AgeControlButton ContinueButton;

	public AgeControlButton ExitButton;

	private string stackTrace;

	private string message;

	private TextEditor textEditor;

	public string Message
	{
		get
		{
			return message;
		}
		set
		{
			message = value;
			ErrorMessage.Text = value;
		}
	}

	public string StackTrace
	{
		get
		{
			return stackTrace;
		}
		set
		{
			stackTrace = value;
			CallStack.Text = value;
			CallStackSW.ResetUp();
		}
	}

	/// <summary>
	/// Created on first use and reused for every copy; it is only a carrier for the clipboard.
	/// </summary>
	private TextEditor TextEditor
	{
		get
		{
			if (textEditor == null)
			{
				textEditor = new TextEditor();
				textEditor.text = string.Empty;
			}
			return textEditor;
		}
	}

	public void OnContinuePlayingCb(GameObject obj)
	{
		Gui.GuiService.HideWindow(this, false);
	}

	public void OnCopyToClipBoardCB(GameObject obj)
	{
		// The report is the message, an 80-dash line, the stack trace, another dash line, then the
		// application version. Every "\n", including those inside the message, becomes "\r\n".
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		stringBuilder.Append(Message);
		stringBuilder.Append("\n");
		stringBuilder.Append(new string('-', 80));
		stringBuilder.Append("\n");
		stringBuilder.Append(StackTrace);
		stringBuilder.Append("\n");
		stringBuilder.Append(new string('-', 80));
		stringBuilder.Append("\n");
		stringBuilder.Append(Cyrotor.Unity.Framework.Application.Version);
		stringBuilder.Replace("\n", "\r\n");
		TextEditor.text = stringBuilder.ToString();
		// Selecting all the text before Copy places the whole report on the system clipboard.
		TextEditor.SelectAll();
		TextEditor.Copy();
	}

	public void OnQuitCB(GameObject obj)
	{
		Cyrotor.Unity.Framework.Application.Quit();
	}
}
