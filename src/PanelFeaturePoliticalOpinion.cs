/*
 * Lists the politics referenced by a target's population politics definitions, with one
 * PoliticalOpinionLine per name and a tooltip bound to that politics. Bind rebuilds the reused
 * politicalImpacts list and hides the panel when the list is empty. Otherwise it fills the table
 * through RefreshPoliticalOpinionLine and fits the panel with a minimum height. Unbind releases
 * each line's tooltip data before the base unbind.
 */
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class PanelFeaturePoliticalOpinion : GuiPanelFeature
{
	/// <summary>
	/// Pairs a politics name with a trend value. Both are set only through the constructor.
	/// </summary>
	private class PoliticalOpinion
	{
		public StaticString PoliticsName { get; private set; }

		public float Trend { get; private set; }

		public PoliticalOpinion(StaticString politicsName, float trend)
		{
			PoliticsName = politicsName;
			Trend = trend;
		}
	}

	public Transform PoliticalOpinionPrefab;

	public AgeTransform TitleLabel;

	public AgeTransform PoliticalOpinionTable;

	/// <summary>
	/// This list is reused across binds. It is cleared at the start of each bind, so names from a
	/// previous target never remain.
	/// </summary>
	private List<string> politicalImpacts = new List<string>();

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IPoliticalOpinionProvider politicalOpinionProvider = this.target as IPoliticalOpinionProvider;
		if (politicalOpinionProvider == null)
		{
			FailAndHide("Target '{0}' is not a IPoliticalOpinionProvider.", this.target);
			return;
		}
		politicalImpacts.Clear();
		for (int i = 0; i < politicalOpinionProvider.PopulationPoliticsDefinitions.Length; i++)
		{
			// Duplicates are kept, so a politics referenced by two definitions produces two lines.
			politicalImpacts.Add(politicalOpinionProvider.PopulationPoliticsDefinitions[i].PoliticsReference.Name);
		}
		if (politicalImpacts.Count == 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// Rows are reserved only when there is at least one name, since an empty list returns
		// early above.
		PoliticalOpinionTable.ReserveChildren(politicalImpacts.Count, PoliticalOpinionPrefab, "Item");
		PoliticalOpinionTable.RefreshChildrenIList(politicalImpacts, RefreshPoliticalOpinionLine);
		PoliticalOpinionTable.ArrangeChildren(false);
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, minimumHeight);
	}

	public override void Unbind()
	{
		// Releases the tooltip data that RefreshPoliticalOpinionLine set on every line found,
		// before the base class unbinds.
		PoliticalOpinionLine[] children = PoliticalOpinionTable.GetChildren<PoliticalOpinionLine>(true);
		foreach (PoliticalOpinionLine politicalOpinionLine in children)
		{
			politicalOpinionLine.AgeTransform.AgeTooltip.ReleaseData();
		}
		base.Unbind();
	}

	/// <summary>
	/// Sets a line's text to the politics title. Its tooltip gets the politics tooltip class, the
	/// politics name as content, and the GuiPolitics wrapper as target.
	/// </summary>
	private void RefreshPoliticalOpinionLine(AgeTransform tableItem, string politicsName, int index)
	{
		PoliticalOpinionLine component = tableItem.GetComponent<PoliticalOpinionLine>();
		Gui.AssertNotNull(component);
		GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(politicsName);
		component.Value.Text = guiPolitics.Title;
		AgeTooltip ageTooltip = component.AgeTransform.AgeTooltip;
		ageTooltip.Class = guiPolitics.TooltipClass;
		ageTooltip.Content = guiPolitics.Name;
		ageTooltip.Target = guiPolitics;
	}
}
