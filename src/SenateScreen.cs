/*
 * Screen for the player's empire senate: Load builds the senators and laws panels and adds the
 * government and support history side panels from their prefabs, and Unload undoes this in reverse
 * order. Each show binds all four panels to the senate of the player's empire and displays them,
 * and each hide hides and unbinds them in the opposite order. Refresh redraws only the two main
 * panels. The nested comparer sorts politics for display by falling support.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// The senate screen: the senators panel, the laws, the government and support history side panels,
/// and the support thresholds (in percent of the support gauge) from which a politics reaches each
/// support level above the first.
/// </summary>
public class SenateScreen : GuiScreen
{
	/// <summary>
	/// SenatorBaseCard.FormatSupportMarkers sets marker i to entry i of this array, so a card's
	/// markers past its length are hidden.
	/// </summary>
	public float[] SupportThresholds;

	public SenatorsPanel SenatorsPanel;

	public ActiveLawsPanel ActiveLawsPanel;

	public Transform GovernmentTypeSidePanelPrefab;

	public Transform SupportHistorySidePanelPrefab;

	public GovernmentTypeSidePanel GovernmentTypeSidePanel { get; private set; }

	public SupportHistorySidePanel SupportHistorySidePanel { get; private set; }

	/// <summary>
	/// UnhighlightPolitics reuses this with a null name; nothing happens when no senators panel is
	/// assigned.
	/// </summary>
	public void HighlightPolitics(string politicsName)
	{
		if (this.SenatorsPanel != null)
		{
			this.SenatorsPanel.HighlightPolitics(politicsName);
		}
	}

	public void UnhighlightPolitics()
	{
		this.HighlightPolitics(null);
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.SenatorsPanel.Load();
		this.ActiveLawsPanel.Load();
		// Side panels are added only after both main panels have loaded, and Unload removes them
		// first.
		this.GovernmentTypeSidePanel = this.sidePanelsWindow.AddSidePanel<GovernmentTypeSidePanel>(this.GovernmentTypeSidePanelPrefab);
		this.SupportHistorySidePanel = this.sidePanelsWindow.AddSidePanel<SupportHistorySidePanel>(this.SupportHistorySidePanelPrefab);
	}

	protected override void Unload()
	{
		// Teardown runs in the reverse order of Load, with base.Unload last.
		this.sidePanelsWindow.RemoveSidePanel(this.SupportHistorySidePanel);
		this.sidePanelsWindow.RemoveSidePanel(this.GovernmentTypeSidePanel);
		this.ActiveLawsPanel.Unload();
		this.SenatorsPanel.Unload();
		base.Unload();
	}

	// The panels show the senate of the player's empire.
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		Senate senate = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
		this.SenatorsPanel.Bind(senate);
		this.SenatorsPanel.Show(instant);
		this.ActiveLawsPanel.Bind(senate);
		this.ActiveLawsPanel.Show(instant);
		this.GovernmentTypeSidePanel.Bind(senate);
		this.sidePanelsWindow.ShowSidePanel(this.GovernmentTypeSidePanel);
		this.SupportHistorySidePanel.Bind(senate);
		this.sidePanelsWindow.ShowSidePanel(this.SupportHistorySidePanel);
		// Redraws the side panels at once so they show the newly bound senate without waiting.
		this.sidePanelsWindow.RefreshVisibleSidePanelsNow();
	}

	protected override void OnBeginHide(bool instant)
	{
		// Each panel is hidden before it is unbound, in the reverse order of OnBeginShow, and
		// base.OnBeginHide runs last.
		this.sidePanelsWindow.HideSidePanel(this.SupportHistorySidePanel);
		this.SupportHistorySidePanel.Unbind();
		this.sidePanelsWindow.HideSidePanel(this.GovernmentTypeSidePanel);
		this.GovernmentTypeSidePanel.Unbind();
		this.ActiveLawsPanel.Hide(instant);
		this.ActiveLawsPanel.Unbind();
		this.SenatorsPanel.Hide(instant);
		this.SenatorsPanel.Unbind();
		base.OnBeginHide(instant);
	}

	protected override void Refresh()
	{
		// The side panels are not refreshed here; they are redrawn when the screen is shown.
		base.Refresh();
		this.SenatorsPanel.RefreshNow();
		this.ActiveLawsPanel.RefreshNow();
	}

	/// <summary>
	/// Orders politics by decreasing support; a null entry (an empty seat) comes last.
	/// </summary>
	public class PoliticsSupportComparer : IComparer<GuiPolitics>
	{
		private readonly Dictionary<GuiPolitics, float> supportByPolitics;

		public PoliticsSupportComparer(Dictionary<GuiPolitics, float> supportByPolitics)
		{
			this.supportByPolitics = supportByPolitics;
		}

		public int Compare(GuiPolitics left, GuiPolitics right)
		{
			if (left == right)
			{
				return 0;
			}

			// Any null entry sorts after every politics.
			if (left == null)
			{
				return 1;
			}

			if (right == null)
			{
				return -1;
			}

			float leftSupport;
			float rightSupport;
			// A politics missing from the dictionary gets 0 from TryGetValue and sorts as having
			// no support.
			this.supportByPolitics.TryGetValue(left, out leftSupport);
			this.supportByPolitics.TryGetValue(right, out rightSupport);
			// Right is compared against left, so the order falls: with left 30 and right 50, the
			// result is 1 and left goes after right.
			int result = rightSupport.CompareTo(leftSupport);
			// Equal support falls back to GuiPolitics' own ordering.
			return (result != 0) ? result : left.CompareTo(right);
		}
	}
}
