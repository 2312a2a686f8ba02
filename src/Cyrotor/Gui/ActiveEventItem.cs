/*
 * Fills one active-event row from a quest step. The title and image come from the quest's GUI
 * element, the effect text joins every ongoing action in the step's log, and the duration shows
 * the longest ongoing action. When the quest is in a choice, the row shows only a fixed tooltip.
 * Otherwise the type icon, its tint and its tooltip come from the objective set's politics
 * element, with a transparent texture as the fallback.
 */
namespace Cyrotor.Gui
{
	using Cyrotor;
	using Cyrotor.Unity.Gui;
	using System;
	using UnityEngine;

	public class ActiveEventItem : GuiBehaviour
	{
		public AgePrimitiveImage EventImage;

		public AgePrimitiveImage TypeIcon;

		public AgePrimitiveLabel DurationValue;

		public AgePrimitiveLabel Title;

		public AgePrimitiveLabel EffectText;

		public AgeTooltip Tooltip;

		public Quest Quest
		{
			get;
			private set;
		}

		public QuestStep Step
		{
			get;
			private set;
		}

		public QuestObjectiveSet ObjectiveSet
		{
			get;
			private set;
		}

		public void Bind(Quest quest, QuestStep step, QuestObjectiveSet objectiveSet)
		{
			this.Quest = quest;
			this.Step = step;
			this.Title.Text = Gui.GetTitle(this.Quest.GuiElementName);
			this.EventImage.Image = Gui.GetTexture(this.Quest.GuiElementName, global::Gui.ImageSize.Quest, null);
			string text = string.Empty;
			// -1 marks that no action is ongoing; it then stays non-positive, so the duration text
			// is emptied below.
			int longestDuration = -1;
			for (int i = 0; i < step.ActionLog.Count; i++)
			{
				QuestActionDescription ongoingAction = step.ActionLog[i];
				if (ongoingAction.IsOnGoing() && ongoingAction.Duration > longestDuration)
				{
					longestDuration = ongoingAction.Duration;
				}
			}
			bool isFirstLine = true;
			for (int j = 0; j < step.ActionLog.Count; j++)
			{
				QuestActionDescription loggedAction = step.ActionLog[j];
				if (loggedAction.IsOnGoing())
				{
					if (isFirstLine)
					{
						isFirstLine = false;
					}
					else
					{
						text += "\n";
					}
					// Each line is told whether its action ends before the longest one: with
					// ongoing durations 3 and 5, the 3 line gets true and the 5 line gets false.
					text += loggedAction.ToGuiString(loggedAction.Duration < longestDuration);
				}
			}
			if (this.Quest.IsInChoice())
			{
				this.Tooltip.Content = "%NarrativeScreenSideMustChoseEventDescription";
				this.TypeIcon.Visible = false;
				this.EffectText.Text = string.Empty;
				this.DurationValue.Text = string.Empty;
				DurationValue.AgeTransform.AgeTooltip.Content = string.Empty;
				EffectText.AgeTransform.AgeTooltip.ReleaseData();
			}
			else
			{
				this.TypeIcon.Visible = true;
				this.EffectText.Text = quest.Localize(text);
				QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = null;
				QuestGuiElement questGuiElement = Gui.GetGuiElement(quest.GuiElementName) as QuestGuiElement;
				if (questGuiElement != null)
				{
					this.Tooltip.Content = quest.Localize(questGuiElement.Description);
					// objectiveSet must be non-null whenever the GUI element exists, since its
					// Index selects the objective set entry.
					objectiveSetGuiElement = questGuiElement.GetObjectiveSetGuiElement(step.Name, objectiveSet.Index);
				}
				else
				{
					this.Tooltip.Content = null;
				}
				Texture2D image = null;
				Color tintColor = Color.white;
				string content = string.Empty;
				if (objectiveSetGuiElement != null)
				{
					ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(objectiveSetGuiElement.PoliticsName);
					if (extendedGuiElement != null)
					{
						image = Gui.GetTexture(extendedGuiElement, global::Gui.ImageSize.Medium, null);
						tintColor = extendedGuiElement.Color;
					}
					else
					{
						image = global::Gui.GetTransparentTexture();
					}
					content = quest.Localize(objectiveSetGuiElement.Description);
				}
				else
				{
					image = global::Gui.GetTransparentTexture();
					content = string.Empty;
				}
				this.TypeIcon.Image = image;
				this.TypeIcon.TintColor = tintColor;
				this.TypeIcon.AgeTransform.AgeTooltip.Content = content;
				if (longestDuration > 0)
				{
					// Durations at or above GuiQuest.InfiniteDurationThreshold show the infinite
					// marker; a duration of 4 below it shows "4[turnColored]".
					this.DurationValue.Text = ((longestDuration < GuiQuest.InfiniteDurationThreshold) ? (longestDuration.ToString() + "[turnColored]") : "[infinite]");
					this.DurationValue.AgeTransform.AgeTooltip.Content = "%NarrativeScreenSideDurationDescription";
				}
				else
				{
					this.DurationValue.Text = string.Empty;
					this.DurationValue.AgeTransform.AgeTooltip.Content = string.Empty;
				}
				// The effect text reuses the type icon's tooltip, so hovering either one shows the
				// objective description.
				EffectText.AgeTransform.AgeTooltip.Copy(this.TypeIcon.AgeTransform.AgeTooltip);
			}
		}

		/// <summary>
		/// Only the bound references are dropped; the widgets keep their current content.
		/// </summary>
		public void Unbind()
		{
			this.Quest = null;
			this.Step = null;
			this.ObjectiveSet = null;
		}
	}
}
