/*
 * Shows the unlocked battle play cards of a target exposing IGuiPlayArrayProvider as a table of
 * PanelFeaturePlayItem rows. Bind needs both a target and a context, reserves one row per card,
 * binds each row through RefreshPlayCard, and fits the panel to its rows.
 */
using UnityEngine;

public class PanelFeaturePlayDeck : GuiPanelFeature
{
	public Transform PlayItemPrefab;

	public AgeTransform PlayItemsTable;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		if (context == null)
		{
			FailAndHide("Context is null.");
			return;
		}
		IGuiPlayArrayProvider guiPlayArrayProvider = target as IGuiPlayArrayProvider;
		if (guiPlayArrayProvider == null)
		{
			FailAndHide("Target '{0}' is not a IGuiPlayArrayProvider.", this.target);
			return;
		}
		GuiBattlePlayCard[] unlockedPlays = guiPlayArrayProvider.UnlockedPlays;
		// A null or empty array hides the panel before any rows are reserved.
		if (unlockedPlays == null || (unlockedPlays != null && unlockedPlays.Length == 0))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		PlayItemsTable.ReserveChildren(unlockedPlays.Length, PlayItemPrefab, "PlayItem");
		PlayItemsTable.RefreshChildrenArray(unlockedPlays, RefreshPlayCard);
		PlayItemsTable.ArrangeChildren(false);
		base.AgeTransform.FitToLastVisibleChildVertically();
	}

	/// <summary>
	/// Binds one reserved row to its card. The row prefab must carry PanelFeaturePlayItem, because
	/// the component is used without a null check.
	/// </summary>
	private void RefreshPlayCard(AgeTransform item, GuiBattlePlayCard guiBattlePlayCard, int index)
	{
		PanelFeaturePlayItem component = item.GetComponent<PanelFeaturePlayItem>();
		component.Bind(guiBattlePlayCard);
	}
}
