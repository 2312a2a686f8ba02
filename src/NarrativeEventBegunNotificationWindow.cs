/*
 * Shows the start of a narrative event quest, lists either the current step's effects or its
 * choices in ChoiceTable, and commits the player's choice through two orders posted one after the
 * other. Refresh builds one of three layouts: a single effects item when the notification has no
 * choice, up to MaxChoices selectable items while a non-forced choice is open, or the single
 * chosen item otherwise. Clicking an item stores its objective set index in
 * currentChosenObjectiveSetIndex. Validating posts OrderPrepareQuestChoice, and OnTicketRaised
 * posts OrderValidateQuestChoice once that is processed. The notification's ChoiceState follows
 * the exchange: ChoiceSelected after the first post, Chosen after preparation, NotChosen after a
 * failure.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using UnityEngine;


public class NarrativeEventBegunNotificationWindow : NotificationWindow
{
	#region Properties

	/// <summary>
	/// Caps the number of choice items built even when the step shows more; a ShownChoiceCount of 5
	/// yields numberOfChoices 3.
	/// </summary>
	public const int MaxChoices = 3;
	public const float ChoicesSpacing = 20.0f;

	public AgeTransform DescriptionGroup;
	public AgeTransform ChoiceTitleGroup;
	public AgePrimitiveLabel ChoiceTitle;
	public AgeTransform ChoiceTable;
	public Transform EventChoiceItemPrefab;
	public AgeControlButton ValidateButton;

	private NotificationNarrativeEventBegun NotificationNarrativeEventBegun
	{
		get;
		set;
	}

	private Quest Quest
	{
		get;
		set;
	}

	private GuiQuest GuiQuest
	{
		get;
		set;
	}

	#endregion

	#region Class variables

	/// <summary>
	/// Number of choice items built in the open-choice layout, also passed to each bound item as
	/// the total count.
	/// </summary>
	private int numberOfChoices;
	/// <summary>
	/// Start delay handed to the next typewriter set up by ConfigureModifier; reset to 0 in
	/// OnBeginShow and raised by increment after each setup.
	/// </summary>
	private float delay;
	/// <summary>
	/// Objective set index of the selected choice; -1 means nothing is selected, which keeps
	/// ValidateButton disabled and makes ValidateCurrentChoice do nothing.
	/// </summary>
	private int currentChosenObjectiveSetIndex = -1;

	private float increment = 0.2f;

	#endregion


	#region Ticket Raising

	/// <summary>
	/// Shared callback for both orders this window posts, so it tells them apart by order type; the
	/// validate order is only posted from here, after preparation succeeds.
	/// </summary>
	public void OnTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Order is OrderPrepareQuestChoice)
		{
			if (e.Result == PostOrderResponse.Processed)
			{
				// OrderPrepareQuestChoice processed, we can now issue OrderValidateQuestChoice
				QuestStep currentStep = this.Quest.GetCurrentStep();
				Ticket ticket;
				OrderValidateQuestChoice validateQuestChoice = new OrderValidateQuestChoice(this.NotificationNarrativeEventBegun.Empire.Index, this.Quest, currentStep.Name);
				Gui.GetActivePlayerController().PostOrder(validateQuestChoice, out ticket, OnTicketRaised);
				// Choices are locked while validation is pending and unlocked again once its
				// result comes back.
				this.ChoiceTable.Enable = false;

				this.NotificationNarrativeEventBegun.ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.Chosen;
			}
			else
			{
				// A rejected preparation returns the notification to NotChosen so a choice can be
				// made again.
				this.NotificationNarrativeEventBegun.ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.NotChosen;
			}
		}

		if (e.Order is OrderValidateQuestChoice)
		{
			if (e.Result == PostOrderResponse.Processed)
			{
				ChoiceTable.Enable = true;
				ValidateButton.Visible = false;
				DismissButton.Visible = true;
				DismissButton.Enable = true;

				// The chosen index is read back from the quest, not from the local selection, so
				// the item kept selected matches what the simulation recorded; every other visible
				// item is hidden.
				currentChosenObjectiveSetIndex = this.Quest.GetFirstStepChoiceIndex();
				for (int i = 0; i < ChoiceTable.Children.Count; i++)
				{
					AgeTransform ageTransform = ChoiceTable.Children[i];

					if (!ageTransform.Visible)
						continue;

					EventChoiceItem shownChoiceItem = ageTransform.GetComponent<EventChoiceItem>();

					if (shownChoiceItem.ObjectiveSet.Index == currentChosenObjectiveSetIndex)
						shownChoiceItem.Select();
					else
						shownChoiceItem.Hide();
				}
			}
			else
			{
				// After a failed validation, the state, the table and the buttons return to their
				// pre-validation form, and the Validate button follows the current selection
				// again.
				this.NotificationNarrativeEventBegun.ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.NotChosen;
				this.ChoiceTable.Enable = true;
				RefreshButtons();
			}
		}
	}

	#endregion

	protected override IEnumerator Load()
	{
		yield return base.Load();

		// MakeThis window's dynamic tracking strict to prevent the various disappearing effects
		this.ChoiceTable.StrictVisibility = true;
	}

	protected override void OnBeginShow(bool instant)
	{
		// Local vars
		AgeModifierTypewriter typewriter;

		base.OnBeginShow(instant);

		// The notification must be a NotificationNarrativeEventBegun; the rest of the window reads
		// its Quest, HasChoice and ChoiceState.
		this.NotificationNarrativeEventBegun = this.GuiNotification as NotificationNarrativeEventBegun;
		Gui.AssertNotNull(this.NotificationNarrativeEventBegun);

		this.Quest = this.NotificationNarrativeEventBegun.Quest;
		if (this.Quest == null)
		{
			Gui.LogWarning("Trying to show a QuestBegunNotificationWindow without any quest.");
			Gui.GuiService.HideWindow(this, false);
		}
		else
		{
			// GuiQuest is rebuilt on each show and cleared in OnEndHide; Refresh's forced-choice
			// branch reads its CurrentStepGuiElement.
			this.GuiQuest = global::GuiQuest.Create(this.Quest);

			this.RefreshNow();

			// While the quest still waits for input nothing is preselected; otherwise the step's
			// stored choice is restored, so reopening the window shows the committed choice.
			currentChosenObjectiveSetIndex = this.Quest.IsWaitingForUserChoice() ? -1 : this.Quest.GetCurrentStep().ChosenObjectiveSetIndex;
		}

		// On a first show the group is revealed and animated in OnEndShow; on later shows it
		// appears at once with its modifiers reset.
		if(this.FirstShow)
			DescriptionGroup.Visible = false;	// Keep Group hidden until the show has ended
		else
		{
			DescriptionGroup.Visible = true;
			DescriptionGroup.ResetAllModifiers(/*base*/ false, /*children*/ false, /*deactivate*/ true);
		}
		delay = 0f;

		typewriter = this.NotificationDescription.GetComponent<AgeModifierTypewriter>();
		// A first show types the description out; later shows jump the typewriter to its end, set
		// both cursors to -1 and recompute the text, as OnQuickShowTextCb also does.
		if (this.FirstShow)
			typewriter.StartAnimation();
		else
		{
			typewriter.ResetToEnd();
			typewriter.ControlLabel.CurrentLine = -1;
			typewriter.ControlLabel.CurrentCharInLine = -1;
			typewriter.ControlLabel.ComputeText();
		}

	}

	protected override void OnEndShow()
	{
		base.OnEndShow();

		if (this.FirstShow)
		{
			DescriptionGroup.Visible = true;
			DescriptionGroup.StartAllModifiers(/*base*/ true, /*children*/ false);
		}
	}

	protected override void OnEndHide()
	{
		// Every EventChoiceItem under the table is unbound before GuiQuest is dropped, so no item
		// keeps its quest binding past the hide.
		foreach (EventChoiceItem boundChoiceItem in this.ChoiceTable.GetChildren<EventChoiceItem>(true))
			boundChoiceItem.Unbind();

		this.GuiQuest = null;
		base.OnEndHide();
	}

	protected override void Refresh()
	{
		// Local vars
		QuestStepChoiceItemDefinition[] stepChoiceDefsToShow;
		QuestStep questStep;
		QuestStepDefinition questStepDefinition;
		QuestStep[] stepsToShow;
		AgeTransform choiceItem;
		EventChoiceItem eventChoiceit;

		base.Refresh();

		// The title tooltip is released on every refresh, so the forced-choice tooltip does not
		// stay on the other layouts.
		ChoiceTitle.AgeTransform.AgeTooltip.ReleaseData();
		// No choice offered: a single item for the current step is bound with BindEventSingleItem
		// and always toggled on.
		if(!this.NotificationNarrativeEventBegun.HasChoice)
		{
			ChoiceTitle.Text = "%NotificationNarrativeEventBegunEventEffectsTitle";

			stepsToShow = new QuestStep[] { this.Quest.GetCurrentStep() };
			ChoiceTable.ReserveChildren(stepsToShow.Length, EventChoiceItemPrefab, "Item");
			ChoiceTable.RefreshChildrenArray(stepsToShow, BindEventSingleItem);

			ChoiceTable.Children[0].GetComponent<EventChoiceItem>().ShowAndFade();
		}
		else if (this.Quest.IsInChoice() && !this.Quest.IsInForcedChoice())
		{
			ChoiceTitle.Text = "%NotificationNarrativeEventBegunSelectChoiceTitle";

			questStep = this.Quest.GetCurrentStep();
			questStepDefinition = this.Quest.QuestDefinition.GetStepDefinitionByName(questStep.Name);
			// numberOfChoices is set here and read by BindEventChoiceItem during
			// RefreshChildrenArray below.
			this.numberOfChoices = Math.Min(questStep.ShownChoiceCount, MaxChoices);

			// Make a table with only shown choices Definitions
			stepChoiceDefsToShow = new QuestStepChoiceItemDefinition[numberOfChoices];

			// Two counters: index walks the step's choice slots and i fills the compact array. If
			// only slots 0, 2 and 3 are shown, the array holds ChoiceItems[0], [2] and [3] in that
			// order.
			for (int i = 0, index = 0; index <= questStep.ChoicesFailureFlags.Length && i < numberOfChoices; index++)
			{
				if (!questStep.IsChoiceShown(index))
					continue;

				stepChoiceDefsToShow[i] = questStepDefinition.Choice.ChoiceItems[index];
				i++;
			}

			ChoiceTable.ReserveChildren(this.numberOfChoices, EventChoiceItemPrefab, "Item");
			ChoiceTable.RefreshChildrenArray(stepChoiceDefsToShow, BindEventChoiceItem);

			// Each visible item starts its fade-in once binding is done.
			for (int i = 0; i < ChoiceTable.Children.Count; i++)
			{
				choiceItem = ChoiceTable.Children[i];

				if (!choiceItem.Visible)
					continue;

				eventChoiceit = choiceItem.GetComponent<EventChoiceItem>();

				eventChoiceit.ShowAndFade();
			}

		}
		else
		{
			// Chosen or forced layout: the quest's first step supplies the chosen objective set
			// index and step definition.
			QuestStep questChosenStep = this.Quest.ReadOnlySteps[0];
			QuestStepDefinition questStepChoiceDefinition = this.Quest.QuestDefinition.GetStepDefinitionByName(questChosenStep.Name);

			// For a forced choice the title tooltip shows the only option's localized reason,
			// colored with the given color code.
			if (this.Quest.GetCurrentStep().ForcedChoice == true)
			{
				// Get the only possible Key
				string tooltipKey = this.GuiQuest.CurrentStepGuiElement.ObjectivesSets[questChosenStep.ChosenObjectiveSetIndex].OnlyChoiceTooltipKey;
				ChoiceTitle.Text = "%NotificationNarrativeEventBegunChoiceForcedTitle";
				ChoiceTitle.AgeTransform.AgeTooltip.Content = Gui.ColorizeText(this.Quest.Localize(tooltipKey), "#E73C3C#");
			}
			else
			{
				ChoiceTitle.Text = "%NotificationNarrativeEventBegunChoiceSelectedTitle";
			}

			// Only the chosen objective set's definition is bound, as a one-element array.
			stepChoiceDefsToShow = new QuestStepChoiceItemDefinition[] { questStepChoiceDefinition.Choice.ChoiceItems[questChosenStep.ChosenObjectiveSetIndex] };
			ChoiceTable.ReserveChildren(stepChoiceDefsToShow.Length, EventChoiceItemPrefab, "Item");
			ChoiceTable.RefreshChildrenArray(stepChoiceDefsToShow, BindEventChoiceItem);

			ChoiceTable.Children[0].GetComponent<EventChoiceItem>().ShowAndFade();

			// Reaching this branch means the quest already holds a choice, so the notification's
			// state is forced to Chosen to match.
			if (this.NotificationNarrativeEventBegun.ChoiceState != NotificationNarrativeEventBegun.ChoiceProcessingState.Chosen)
			{
				Gui.LogWarning("Quest and NotificationNarrativeEventBegun somehow out of sync. It seems the choice has been transfered to the quest but not to the Notification. Network error?");
				this.NotificationNarrativeEventBegun.ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.Chosen;
			}
		}

		RefreshButtons();

		NotificationDescription.Text = Quest.Localize(Gui.GetDescription(Quest.GuiElementName));

		// The description typewriter is set up only on a first show; later shows display the full
		// text at once.
		if (FirstShow)
			ConfigureModifier(NotificationDescription);
	}

	/// <summary>
	/// Validate is shown only while the quest is in a choice and the notification offers one, and
	/// enabled once an index is selected. Dismiss is shown whenever Validate is hidden and is
	/// always enabled.
	/// </summary>
	private void RefreshButtons()
	{
		this.ValidateButton.Visible = this.Quest.IsInChoice() && this.NotificationNarrativeEventBegun.HasChoice;
		this.ValidateButton.Enable = currentChosenObjectiveSetIndex >= 0;
		this.DismissButton.Visible = !ValidateButton.Visible;
		this.DismissButton.Enable = true;
	}

	/// <summary>
	/// First stage of committing a choice; does nothing without a selection. Disabling the button
	/// blocks a second post while the ticket is pending.
	/// </summary>
	private void ValidateCurrentChoice()
	{
		// local vars
		OrderPrepareQuestChoice orderPrepareQuestChoice;
		QuestStep currentStep;
		Ticket ticket;

		if(currentChosenObjectiveSetIndex >= 0)
		{
			currentStep = this.Quest.GetCurrentStep();
			orderPrepareQuestChoice = new OrderPrepareQuestChoice(Gui.PlayerEmpire.Index, this.Quest, currentStep.Name, this.currentChosenObjectiveSetIndex);
			Gui.GetActivePlayerController().PostOrder(orderPrepareQuestChoice, out ticket, OnTicketRaised);

			this.NotificationNarrativeEventBegun.ChoiceState = NotificationNarrativeEventBegun.ChoiceProcessingState.ChoiceSelected;
			this.ValidateButton.Enable = false;
		}
	}

	/// <summary>
	/// Sets up the label's typewriter with the current delay and then advances it, so successive
	/// calls start 0, 0.2, 0.4 seconds in.
	/// </summary>
	private void ConfigureModifier(AgePrimitiveLabel label)
	{
		AgeModifierTypewriter descriptionTypewriter = label.GetComponent<AgeModifierTypewriter>();

		descriptionTypewriter.SetupModifier(label.Text, /* move here */ 0, 50f);
		descriptionTypewriter.StartDelay = delay;

		delay += increment;

	}

	/// <summary>
	/// Binds one choice row: the definition's ObjectiveSetIndex selects the step's objective set.
	/// On a first show, items wait for the title group's first modifier to finish; a duration of
	/// 0.5 and start delay of 0.3 give 0.8.
	/// </summary>
	private void BindEventChoiceItem(AgeTransform tableItem, QuestStepChoiceItemDefinition choiceItemDefinition, int index)
	{
		// Local vars
		EventChoiceItem eventChoiceItem = tableItem.GetComponent<EventChoiceItem>();
		QuestStep questStep = this.Quest.GetCurrentStep();
		QuestObjectiveSet questObjectiveSet = questStep.ObjectiveSets[choiceItemDefinition.ObjectiveSetIndex];
		AgeModifierItem am;
		float startDelay;

		Gui.AssertNotNull(questStep);

		am = ChoiceTitleGroup.AgeFirstModifierSet.ModifierItems[0];
		startDelay = FirstShow ? am.Duration + am.StartDelay : 0f;

		// The item gets numberOfChoices as its total while the quest is in a choice, and 1 in the
		// chosen layout.
		eventChoiceItem.Bind(this.Quest, questStep, questObjectiveSet, this.gameObject, index, Quest.IsInChoice() ? numberOfChoices : 1, startDelay);
		eventChoiceItem.Toggle.State =  currentChosenObjectiveSetIndex == eventChoiceItem.ObjectiveSet.Index;
	}

	/// <summary>
	/// Binds the effects row used when no choice is offered, always from the step's first objective
	/// set and toggled on.
	/// </summary>
	private void BindEventSingleItem(AgeTransform tableItem, QuestStep step, int index)
	{
		// Local vars
		EventChoiceItem eventChoiceItem = tableItem.GetComponent<EventChoiceItem>();

		Gui.AssertNotNull(step);
		AgeModifierItem am;
		float startDelay;

		am = ChoiceTitleGroup.AgeFirstModifierSet.ModifierItems[0];
		startDelay = FirstShow ? am.Duration + am.StartDelay : 0f;

		eventChoiceItem.Bind(this.Quest, step, step.ObjectiveSets[0], this.gameObject, index, /* step isn't choice */ 1, startDelay);
		eventChoiceItem.Toggle.State = true;
	}

	/// <summary>
	/// While a choice is open, toggles act like radio buttons and record the clicked item's index.
	/// Otherwise every visible toggle is set back on, so a click cannot clear the shown item.
	/// </summary>
	private void OnChoiceSelected(EventChoiceItem choiceItem)
	{
		// Local variables
		EventChoiceItem currentChoiceItem;
		AgeTransform ageTransform;

		if (NotificationNarrativeEventBegun.HasChoice && Quest.IsInChoice())
		{
			for (int i = 0; i < ChoiceTable.Children.Count; i++)
			{
				ageTransform = ChoiceTable.Children[i];

				if (!ageTransform.Visible)
					continue;

				currentChoiceItem = ageTransform.GetComponent<EventChoiceItem>();

				if (choiceItem == currentChoiceItem)
				{
					currentChosenObjectiveSetIndex = currentChoiceItem.ObjectiveSet.Index;
					currentChoiceItem.Toggle.State = true;

				}
				else
				{
					currentChoiceItem.Toggle.State = false;
				}
			}

			RefreshButtons();


		}
		else
		{
			for (int i = 0; i < ChoiceTable.Children.Count; i++)
			{
				ageTransform = ChoiceTable.Children[i];

				if (!ageTransform.Visible)
					continue;

				currentChoiceItem = ageTransform.GetComponent<EventChoiceItem>();
				currentChoiceItem.Toggle.State = true;
			}
		}

	}

	private void OnValidateCb(GameObject obj = null)
	{
		this.ValidateCurrentChoice();
	}

	/// <summary>
	/// A double click selects the item and validates it in one step, only while a choice is open.
	/// </summary>
	private void OnChoiceDoubleClick(EventChoiceItem choiceItem)
	{
		if (NotificationNarrativeEventBegun.HasChoice && Quest.IsInChoice())
		{
			OnChoiceSelected(choiceItem);
			ValidateCurrentChoice();
		}
	}

	/// <summary>
	/// Skips the typewriter animation and renders the whole description at once; the typewriter
	/// component may be absent.
	/// </summary>
	private void OnQuickShowTextCb()
	{
		// Local vars
		AgeModifierTypewriter descriptionTypewriter = this.NotificationDescription.GetComponent<AgeModifierTypewriter>();

		if (descriptionTypewriter != null)
			descriptionTypewriter.ResetToEndAndUpdate();
		NotificationDescription.CurrentLine = -1;
		NotificationDescription.CurrentCharInLine = -1;
		NotificationDescription.ComputeText();
	}

}
