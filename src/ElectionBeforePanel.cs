/*
 * Lets the player pick at most one election action and one politics before an election, then hands
 * both picks on as the step result. Each time the panel shows, it clears the picks, lists the
 * actions whose prerequisites the player's senate meets and every politics in the database, and
 * binds one toggle to each entry. Toggles report back by message: an action toggle sends
 * OnElectionActionToggledCb with itself, and a politics toggle calls OnPoliticsToggledCb with its
 * game object. Each callback then rewrites the state of every toggle in its table, so only the
 * picked one stays on. GetStepResult returns the two picks, and either may be null.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// The first step of an election: the player picks the election action and the politics it favours.
/// With nothing picked, the election takes its default action and the senate's main politics.
/// </summary>
public class ElectionBeforePanel : ElectionPanel
{
	public AgeTransform ElectionActionsTable;

	public Transform ElectionActionTogglePrefab;

	public AgeTransform PoliticsTable;

	public Transform PoliticsTogglePrefab;

	private List<ElectionActionDefinition> electionActionDefinitions = new List<ElectionActionDefinition>();

	private List<PoliticsDefinition> politicsDefinitions = new List<PoliticsDefinition>();

	public ElectionActionDefinition SelectedElectionAction { get; set; }

	public PoliticsDefinition SelectedPolitics { get; set; }

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The picks are cleared on every show so that a choice made in an earlier election does
		// not carry into this one's result.
		this.SelectedElectionAction = null;
		this.SelectedPolitics = null;
		// The actions the empire can take are those whose prerequisites its senate meets, as the election checks them.
		Senate senate = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
		// The list is rebuilt from scratch on each show; without the clear, actions would pile up
		// and repeat across shows.
		this.electionActionDefinitions.Clear();
		foreach (ElectionActionDefinition electionActionDefinition in Databases.GetDatabase<ElectionActionDefinition>(false).GetValues())
		{
			if (PrerequisiteHelper.CheckPrerequisites(senate, electionActionDefinition, ElectionActionDefinition.Tags.Prerequisite))
			{
				this.electionActionDefinitions.Add(electionActionDefinition);
			}
		}
		this.politicsDefinitions = new List<PoliticsDefinition>(Databases.GetDatabase<PoliticsDefinition>(false).GetValues());
		this.ElectionActionsTable.ReserveChildren(this.electionActionDefinitions.Count, this.ElectionActionTogglePrefab, "Item");
		this.ElectionActionsTable.RefreshChildrenIList(this.electionActionDefinitions, new AgeTransform.RefreshTableItem<ElectionActionDefinition>(this.SetupElectionAction));
		this.ElectionActionsTable.ArrangeChildren(false);
		this.PoliticsTable.ReserveChildren(this.politicsDefinitions.Count, this.PoliticsTogglePrefab, "Item");
		this.PoliticsTable.RefreshChildrenIList(this.politicsDefinitions, new AgeTransform.RefreshTableItem<PoliticsDefinition>(this.SetupPolitics));
		this.PoliticsTable.ArrangeChildren(false);
	}

	protected override object[] GetStepResult()
	{
		return new object[]
		{
			this.SelectedElectionAction,
			this.SelectedPolitics
		};
	}

	private void SetupElectionAction(AgeTransform tableItem, ElectionActionDefinition electionActionDefinition, int index)
	{
		ElectionActionToggle boundToggle = tableItem.GetComponent<ElectionActionToggle>();
		boundToggle.Bind(electionActionDefinition, Gui.PlayerEmpire, base.gameObject);
		// Every item starts switched off, to match the SelectedElectionAction that was cleared on
		// show.
		boundToggle.Toggle.State = false;
	}

	private void SetupPolitics(AgeTransform tableItem, PoliticsDefinition politicsDefinition, int index)
	{
		AgeControlToggle toggle = tableItem.GetComponent<AgeControlToggle>();
		toggle.State = false;
		toggle.OnSwitchObject = base.gameObject;
		toggle.OnSwitchMethod = "OnPoliticsToggledCb";
		toggle.OnSwitchData = politicsDefinition;
		GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(politicsDefinition.Name);
		if (guiPolitics != null)
		{
			tableItem.GetComponent<AgePrimitiveImage>().Image = guiPolitics.GetImage(Gui.ImageSize.Small);
		}
	}

	// One action at most is picked: switching one on switches the others off.
	private void OnElectionActionToggledCb(ElectionActionToggle electionActionToggle)
	{
		this.SelectedElectionAction = electionActionToggle.Toggle.State ? electionActionToggle.ElectionActionDefinition : null;
		foreach (ElectionActionToggle other in this.ElectionActionsTable.GetChildren<ElectionActionToggle>(true))
		{
			// A toggle stays on only if it holds the picked definition. When the player switches
			// the picked one off, the pick is null and every toggle goes off. For example, turning
			// B on while A is on makes B the pick, so A is switched off and B stays on.
			other.Toggle.State = other.ElectionActionDefinition == this.SelectedElectionAction && this.SelectedElectionAction != null;
		}
	}

	private void OnPoliticsToggledCb(GameObject obj = null)
	{
		AgeControlToggle toggle = obj.GetComponent<AgeControlToggle>();
		// OnSwitchData holds the definition that SetupPolitics stored on this toggle, so the pick
		// is read back from it.
		this.SelectedPolitics = toggle.State ? (PoliticsDefinition)toggle.OnSwitchData : null;
		foreach (AgeControlToggle other in this.PoliticsTable.GetChildren<AgeControlToggle>(true))
		{
			other.State = this.SelectedPolitics != null && other.OnSwitchData == this.SelectedPolitics;
		}
	}
}
