using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// What the screens show of a quest: its GUI element, title, type and the current step's texts.
/// </summary>
public class GuiQuest
{
	// Durations from this many turns on are shown as infinite.
	public const int InfiniteDurationThreshold = 1000;

	private QuestGuiElement questGuiElement;

	public GuiQuest(Quest quest)
	{
		this.Quest = quest;
	}

	public Quest Quest { get; private set; }

	public QuestGuiElement QuestGuiElement
	{
		get
		{
			if (this.questGuiElement == null && this.Quest != null)
			{
				this.questGuiElement = Gui.GetGuiElement<QuestGuiElement>(this.Quest.GuiElementName);
			}
			return this.questGuiElement;
		}
	}

	public virtual string Category
	{
		get
		{
			return this.Quest.Category;
		}
	}

	public virtual string SubCategory
	{
		get
		{
			return this.Quest.SubCategory;
		}
	}

	public virtual string TooltipClass
	{
		get
		{
			return "QuestDescription";
		}
	}

	public virtual bool IsObjectiveAvailable
	{
		get
		{
			return true;
		}
	}

	public string Title
	{
		get
		{
			return (this.QuestGuiElement != null) ? Gui.Localize(this.QuestGuiElement.Title) : this.Quest.Name.ToString();
		}
	}

	public string LocalizedQuestType
	{
		get
		{
			return Gui.GetLocalizedTitle(this.Quest.Category, false);
		}
	}

	// Null when the GUI element has no texts for the current step.
	public QuestGuiElement.StepGuiElement CurrentStepGuiElement
	{
		get
		{
			QuestStep step = this.Quest.GetCurrentStep();
			if (step == null || this.QuestGuiElement == null)
			{
				return null;
			}
			return this.QuestGuiElement.GetStepGuiElementByName(step.Name);
		}
	}

	/// <summary>
	/// Writes the objective set's title and description (from the current step's GUI texts) in the labels given,
	/// and the description in the tooltip.
	/// </summary>
	public void SetupObjectiveTitle(QuestObjectiveSet objectiveSet, AgePrimitiveLabel titleLabel, AgePrimitiveLabel descriptionLabel, AgeTooltip tooltip, bool showProgress, bool wordWrap)
	{
		QuestGuiElement.StepGuiElement stepGuiElement = this.CurrentStepGuiElement;
		QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = null;
		if (objectiveSet != null && stepGuiElement != null && stepGuiElement.ObjectivesSets != null && objectiveSet.Index >= 0 && objectiveSet.Index < stepGuiElement.ObjectivesSets.Length)
		{
			objectiveSetGuiElement = stepGuiElement.ObjectivesSets[objectiveSet.Index];
		}
		string title = (objectiveSetGuiElement != null) ? Gui.Localize(objectiveSetGuiElement.Title) : this.Title;
		string description = (objectiveSetGuiElement != null) ? Gui.Localize(objectiveSetGuiElement.Description) : string.Empty;
		if (titleLabel != null)
		{
			titleLabel.Text = title;
		}
		if (descriptionLabel != null)
		{
			descriptionLabel.Text = description;
		}
		if (tooltip != null)
		{
			tooltip.Content = description;
		}
	}

	// A deed gets its own wrapper.
	public static GuiQuest Create(Quest quest)
	{
		if (quest.Category == QuestDefinition.CategoryDeed)
		{
			return new GuiDeed(quest);
		}
		return new GuiQuest(quest);
	}

	public virtual Texture2D GetImage(StaticString size)
	{
		return (this.QuestGuiElement != null) ? Gui.GetTexture(this.QuestGuiElement, size, null) : null;
	}

	/// <summary>
	/// Fills the list with (empire index, finished steps) for every empire running this quest
	/// instance, the most advanced first.
	/// </summary>
	public void GetCompetitorsRankedList(List<Pair<int, int>> ranking)
	{
		ranking.Clear();
		IQuestManagementService service = Services.GetService<IQuestManagementService>();
		List<Quest> quests = (service != null) ? service.GetQuestsByInstanceId(this.Quest.QuestInstanceID) : null;
		if (quests == null || quests.Count == 0)
		{
			quests = new List<Quest> { this.Quest };
		}
		for (int index = 0; index < quests.Count; index++)
		{
			int finishedSteps = 0;
			for (int stepIndex = 0; stepIndex < quests[index].ReadOnlySteps.Count; stepIndex++)
			{
				if (quests[index].ReadOnlySteps[stepIndex].StepState == QuestStepState.Finished)
				{
					finishedSteps++;
				}
			}
			ranking.Add(new Pair<int, int>(quests[index].EmpireIndex, finishedSteps));
		}
		ranking.Sort((left, right) => right.Second.CompareTo(left.Second));
	}
}
