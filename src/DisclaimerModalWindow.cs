/*
 * Steps the player through a series of disclaimers, or shows a single informative message, in the
 * same modal window. Show takes parallel arrays of titles, texts and registry keys and starts at
 * index 0 with Accept and Decline visible. Each accept records that disclaimer's key and advances;
 * after the last one the window hides, while Decline quits the application. ShowInformative swaps
 * in the More Info and Next buttons instead, and all input is swallowed while the window is open.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Runtime;
using System.Diagnostics;
using UnityEngine;

public class DisclaimerModalWindow : GuiModalWindow, IInputHandler
{
	public AgePrimitiveLabel Title;

	public AgeControlScrollView ContentSW;

	public AgePrimitiveLabel Content;

	public AgeControlButton AcceptButton;

	public AgeControlButton DeclineButton;

	public AgeControlButton MoreInfoButton;

	public AgeControlButton NextButton;

	private string[] titles;

	private string[] contents;

	private StaticString[] disclaimerAcknowledgeds;

	private int currentDisclaimerIndex;

	/// <summary>
	/// titles must not be empty, because index 0 is read at once. contents and
	/// disclaimerAcknowledgeds need at least as many entries as titles.
	/// </summary>
	public void Show(string[] titles, string[] contents, StaticString[] disclaimerAcknowledgeds)
	{
		this.titles = titles;
		this.contents = contents;
		this.disclaimerAcknowledgeds = disclaimerAcknowledgeds;
		this.currentDisclaimerIndex = 0;
		this.Title.Text = titles[this.currentDisclaimerIndex];
		this.Content.Text = contents[this.currentDisclaimerIndex];
		this.ContentSW.ResetUp();
		this.AcceptButton.AgeTransform.Visible = true;
		this.DeclineButton.AgeTransform.Visible = true;
		this.MoreInfoButton.AgeTransform.Visible = false;
		this.NextButton.AgeTransform.Visible = false;
		Gui.GuiService.ShowWindow(this, false);
	}

	/// <summary>
	/// The disclaimer arrays and index are left as they are. Accept is hidden here, so OnAcceptCB
	/// is not reachable from this mode's buttons.
	/// </summary>
	public void ShowInformative(string title, string description)
	{
		this.Title.Text = title;
		this.Content.Text = description;
		this.AcceptButton.AgeTransform.Visible = false;
		this.DeclineButton.AgeTransform.Visible = false;
		this.MoreInfoButton.AgeTransform.Visible = true;
		this.NextButton.AgeTransform.Visible = true;
		Gui.GuiService.ShowWindow(this, false);
	}

	public override bool HandleInput(StaticString inputAction)
	{
		// Returns true for every action, so Exit or right-click can never dismiss the window; only
		// its buttons can.
		return true;
	}

	public void OnAcceptCB(GameObject obj)
	{
		// A null key records nothing for this disclaimer, but it still advances.
		if (this.disclaimerAcknowledgeds[this.currentDisclaimerIndex] != null)
		{
			Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(this.disclaimerAcknowledgeds[this.currentDisclaimerIndex], true);
		}
		// With two titles, the first accept moves to index 1 and the second accept hides the
		// window.
		if (this.currentDisclaimerIndex + 1 < this.titles.Length)
		{
			this.currentDisclaimerIndex++;
			this.Title.Text = this.titles[this.currentDisclaimerIndex];
			this.Content.Text = this.contents[this.currentDisclaimerIndex];
			return;
		}
		Gui.GuiService.HideWindow(this, false);
	}

	private void OnDeclineCB(GameObject obj)
	{
		// Declining ends the application.
		Cyrotor.Unity.Framework.Application.Quit();
	}

	private void OnMoreInfoCB(GameObject obj)
	{
		// Opens an external web page through the operating system's default handler.
		Process.Start("http://www.community.example/endless-space-2");
	}

	private void OnNextCB(GameObject obj)
	{
		Gui.GuiService.HideWindow(this, false);
	}
}
