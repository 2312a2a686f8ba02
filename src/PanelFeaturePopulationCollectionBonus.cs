/*
 * Lists a target's population collection bonus thresholds, one
 * PanelFeaturePopulationCollectionBonusThreshold row per item, each refreshed through
 * RefreshThresholdItem. The panel is visible only when there is at least one item, and it is
 * fitted vertically to its last visible row.
 */
using UnityEngine;

public class PanelFeaturePopulationCollectionBonus : GuiPanelFeature
{
	public Transform ThresholdItemPrefab;

	public AgeTransform ThresholdTable;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		IPopulationCollectionBonusProvider populationCollectionBonusProvider = target as IPopulationCollectionBonusProvider;
		if (populationCollectionBonusProvider == null)
		{
			// A null target is reported without a type.
			FailAndHide("PanelFeaturePopulationCollectionBonus expects target of type IPopulationCollectionBonusProvider. Got {0}", (target != null) ? target.GetType() : null);
			return;
		}
		// ThresholdItems is used without a null check, so the provider must return an array,
		// though it may be empty.
		PopulationCollectionBonusTrait.Item[] thresholdItems = populationCollectionBonusProvider.ThresholdItems;
		ThresholdTable.ReserveChildren(thresholdItems.Length, ThresholdItemPrefab, "PanelFeaturePopulationCollectionBonusThreshold");
		// Children are arranged both before and after the refresh. Rows can hide themselves during
		// the refresh, so the second pass lays out their final visibility.
		ThresholdTable.ArrangeChildren(false);
		ThresholdTable.RefreshChildrenArray(thresholdItems, RefreshThresholdItem);
		ThresholdTable.ArrangeChildren(false);
		// Zero items hide the panel. With one or more items it stays visible, even if every row
		// has hidden itself.
		base.AgeTransform.Visible = thresholdItems.Length > 0;
		base.AgeTransform.FitToLastVisibleChildVertically();
	}

	/// <summary>
	/// Binds one reserved row to its threshold item. The row prefab must carry the threshold
	/// component.
	/// </summary>
	private void RefreshThresholdItem(AgeTransform child, PopulationCollectionBonusTrait.Item item, int index)
	{
		PanelFeaturePopulationCollectionBonusThreshold component = child.GetComponent<PanelFeaturePopulationCollectionBonusThreshold>();
		Gui.AssertNotNull(component);
		component.Refresh(item);
	}
}
