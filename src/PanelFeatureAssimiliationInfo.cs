/*
 * Summarizes the factions of the target's trait providers as a comma-separated list of localized
 * names. A name that appears more than once is followed by its count in parentheses.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui;

public class PanelFeatureAssimiliationInfo : GuiPanelFeature
{
	public AgePrimitiveLabel InfoLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IAssimilationInfoProvider assimilationInfoProvider = this.target as IAssimilationInfoProvider;
		if (assimilationInfoProvider == null)
		{
			FailAndHide("Target '{0}' is not a IAssimilationInfoProvider.", this.target);
			return;
		}
		string factionNames = string.Empty;
		// Counts are keyed by localized name, so factions sharing a name are merged into one
		// entry.
		Dictionary<string, int> factionCounts = new Dictionary<string, int>();
		for (int i = 0; i < assimilationInfoProvider.TraitProviders.Length; i++)
		{
			string localizedName = assimilationInfoProvider.TraitProviders[i].Faction.LocalizedName;
			if (!factionCounts.ContainsKey(localizedName))
			{
				factionCounts.Add(localizedName, 1);
			}
			else
			{
				factionCounts[localizedName]++;
			}
		}
		int entryIndex = 0;
		foreach (KeyValuePair<string, int> factionCount in factionCounts)
		{
			factionNames += factionCount.Key;
			if (factionCount.Value > 1)
			{
				string factionNamesSoFar = factionNames;
				factionNames = factionNamesSoFar + " (" + factionCount.Value + ")";
			}
			// No separator follows the last entry; e.g. counts A:2 and B:1 produce "A (2), B".
			if (entryIndex < factionCounts.Count - 1)
			{
				factionNames += ", ";
			}
			entryIndex++;
		}
		// An empty TraitProviders array leaves the string empty and hides the row.
		if (string.IsNullOrEmpty(factionNames))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		InfoLabel.Text = factionNames;
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = UnityEngine.Mathf.Max(base.AgeTransform.Height, base.minimumHeight);
	}
}
