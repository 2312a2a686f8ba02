/*
 * Shows one choice of a quest step as a toggle with a localized title, and reports a click to a
 * client object. Bind stores the choice's state and wires the toggle. Unbind drops the references,
 * so later clicks send nothing. The other methods only change visibility or toggle state.
 */
using UnityEngine;

/// <summary>
/// One option of a narrative event window: the objective set it stands for, shown as a toggle.
/// Clicking it tells the window through "OnChoiceSelected".
/// </summary>
public class EventChoiceItem : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public AgePrimitiveLabel Title;

	private GameObject client;

	public Quest Quest { get; private set; }

	public QuestStep Step { get; private set; }

	public QuestObjectiveSet ObjectiveSet { get; private set; }

	public int Index { get; private set; }

	public int ChoiceCount { get; private set; }

	public float StartDelay { get; private set; }

	public void Bind(Quest quest, QuestStep step, QuestObjectiveSet objectiveSet, GameObject client, int index, int choiceCount, float startDelay)
	{
		this.Quest = quest;
		this.Step = step;
		this.ObjectiveSet = objectiveSet;
		this.client = client;
		this.Index = index;
		this.ChoiceCount = choiceCount;
		this.StartDelay = startDelay;
		if (this.Toggle != null)
		{
			// The toggle calls OnSwitchCb by name on this object, so renaming that method silently
			// breaks the click.
			this.Toggle.OnSwitchObject = this.gameObject;
			this.Toggle.OnSwitchMethod = "OnSwitchCb";
		}
		if (this.Title != null)
		{
			QuestGuiElement questGuiElement = Gui.GetGuiElement<QuestGuiElement>(quest.GuiElementName);
			// The title is looked up by step name and objective set index; with no gui element or
			// no set, it stays empty.
			QuestGuiElement.ObjectiveSetGuiElement objectiveSetGuiElement = (questGuiElement != null && objectiveSet != null) ? questGuiElement.GetObjectiveSetGuiElement(step.Name, objectiveSet.Index) : null;
			this.Title.Text = (objectiveSetGuiElement != null) ? quest.Localize(objectiveSetGuiElement.Title) : string.Empty;
		}
		this.AgeTransform.Visible = true;
	}

	public void Unbind()
	{
		this.Quest = null;
		this.Step = null;
		this.ObjectiveSet = null;
		this.client = null;
	}

	public void Select()
	{
		if (this.Toggle != null)
		{
			this.Toggle.State = true;
		}
		this.AgeTransform.Visible = true;
	}

	public void Hide()
	{
		this.AgeTransform.Visible = false;
	}

	public void ShowAndFade()
	{
		this.AgeTransform.Visible = true;
		// Resetting before starting makes the fade play from its beginning on each call.
		this.AgeTransform.ResetAllModifiers(true, true, true);
		this.AgeTransform.StartAllModifiers(true, true);
	}

	private void OnSwitchCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			// The item sends itself, so the client reads Index, Quest and ObjectiveSet from it.
			this.client.SendMessage("OnChoiceSelected", this);
		}
	}
}
