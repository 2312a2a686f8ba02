using UnityEngine;

/// <summary>
/// The last step of an election: it shows the senate the election gave. Finishing it acknowledges
/// the election, which then lets the turn go on, and closes the window.
/// </summary>
public class ElectionFinalPanel : ElectionPanel
{
	public ElectionResult SenateElectionResult
	{
		get
		{
			return (this.Arguments != null && this.Arguments.Length > 0) ? this.Arguments[0] as ElectionResult : null;
		}
	}

	protected override void OnNextStepCb(GameObject obj = null)
	{
		base.OnNextStepCb(obj);
		Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().Election.ChangeState(Election.ElectionProcessingState.Acknowledged);
		Gui.GuiService.GetWindow<ElectionModalWindow>(false).SendMessage("OnNextStepCb", obj);
	}
}
