using System.Collections;
using UnityEngine;

/// <summary>
/// The military screen of the player's empire, opened from the control banner once the empire's
/// military gameplay is unlocked; its side panel tells the empire's juggernauts against their
/// maximum; its ground troops button opens the window where the empire's troops are managed.
/// </summary>
public class MilitaryScreen : GuiScreen, IGameplayLockedScreen
{
	public Transform MilitaryJuggernautStatusSidePanelPrefab;

	public MilitaryJuggernautStatusSidePanel MilitaryJuggernautStatusSidePanel { get; private set; }

	public bool IsAccessible
	{
		get
		{
			DepartmentOfDefense departmentOfDefense = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
			Gui.AssertNotNull(departmentOfDefense);
			return departmentOfDefense.MilitaryScreenGameplayUnlocked;
		}
	}

	public FailureInfo InaccessibilityFailureInfo
	{
		get
		{
			return new FailureInfo(FailureFlags.MissingMilitaryTech);
		}
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.MilitaryJuggernautStatusSidePanel = this.sidePanelsWindow.AddSidePanel<MilitaryJuggernautStatusSidePanel>(this.MilitaryJuggernautStatusSidePanelPrefab);
	}

	protected override void Unload()
	{
		this.sidePanelsWindow.RemoveSidePanel(this.MilitaryJuggernautStatusSidePanel);
		this.MilitaryJuggernautStatusSidePanel = null;
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.MilitaryJuggernautStatusSidePanel.Bind(Gui.PlayerEmpire);
		this.sidePanelsWindow.ShowSidePanel(this.MilitaryJuggernautStatusSidePanel);
		this.sidePanelsWindow.RefreshVisibleSidePanelsNow();
	}

	private void OnGroundTroopsCb(GameObject obj = null)
	{
		Gui.GuiService.ShowWindow<GroundTroopManagementModalWindow>(false);
	}

	protected override void OnBeginHide(bool instant)
	{
		this.sidePanelsWindow.HideSidePanel(this.MilitaryJuggernautStatusSidePanel);
		this.MilitaryJuggernautStatusSidePanel.Unbind();
		base.OnBeginHide(instant);
	}
}
