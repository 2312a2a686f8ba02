// The game's screen of quests and narrative; a quest can be preselected before it shows.
using System.Collections;
using System.Linq;
using Cyrotor.Unity.Framework;

public class NarrativeScreen : GuiScreen
{
	public NarrativeScreenSelectedQuestPanel SelectedQuestPanel;

	public Quest PreselectedQuest { get; private set; }

	public Quest SelectedQuest { get; private set; }

	public void PreselectQuest(Quest quest)
	{
		this.PreselectedQuest = quest;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.SelectedQuestPanel.Load();
	}

	protected override void Unload()
	{
		this.SelectedQuestPanel.Unload();
		base.Unload();
	}

	// Shows the preselected quest, else the player's first quest; without any the panel stays hidden.
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
		this.SelectedQuest = this.PreselectedQuest ?? ((questRepositoryService != null) ? questRepositoryService.AsEnumerable(Gui.PlayerEmpire.Index).FirstOrDefault() : null);
		this.PreselectedQuest = null;
		if (this.SelectedQuest != null)
		{
			this.SelectedQuestPanel.Show(instant);
			this.SelectedQuestPanel.Bind(this.SelectedQuest);
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		this.SelectedQuestPanel.Hide(instant);
		this.SelectedQuest = null;
		base.OnBeginHide(instant);
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.SelectedQuest != null)
		{
			this.SelectedQuestPanel.Bind(this.SelectedQuest);
		}
	}
}
