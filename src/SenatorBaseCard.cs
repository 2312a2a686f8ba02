using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Base of the senate cards, with the gauge markers they share: one marker per support threshold
/// of the senate screen, and one per politics experience status.
/// </summary>
public class SenatorBaseCard : GuiBehaviour
{
	/// <summary>
	/// Places marker i at support threshold i of the senate screen; markers past the last threshold
	/// are hidden.
	/// </summary>
	public static void FormatSupportMarkers(AgeTransform[] supportMarkers)
	{
		if (supportMarkers == null)
		{
			return;
		}

		SenateScreen senateScreen = Gui.GuiService.GetWindow<SenateScreen>(true);
		float[] thresholds = (senateScreen != null) ? senateScreen.SupportThresholds : null;
		for (int i = 0; i < supportMarkers.Length; i++)
		{
			bool visible = thresholds != null && i < thresholds.Length;
			supportMarkers[i].Visible = visible;
			if (visible)
			{
				supportMarkers[i].PercentRight = thresholds[i];
			}
		}
	}

	/// <summary>
	/// One marker per experience status after the first, spread evenly along the gauge.
	/// </summary>
	public static void FormatExperienceMarkers(GuiPolitics guiPolitics, AgeTransform markersGroup, Transform markerPrefab)
	{
		if (guiPolitics == null || markersGroup == null)
		{
			return;
		}

		IDatabase<PoliticsExperienceStatusDefinition> database = Databases.GetDatabase<PoliticsExperienceStatusDefinition>(false);
		int statusCount = (database != null) ? database.GetValues().Length : 0;
		int markerCount = Mathf.Max(0, statusCount - 1);
		markersGroup.ReserveChildren(markerCount, markerPrefab, "ExperienceMarker");
		int index = 0;
		foreach (AgeTransform marker in markersGroup.GetChildren<AgeTransform>())
		{
			index++;
			marker.PercentRight = (statusCount > 0) ? (100f * index / statusCount) : 0f;
		}
	}
}
