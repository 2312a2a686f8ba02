/*
 * After the base refresh, arranges ContentTable and gives the panel its height.
 */
using Cyrotor.Unity.Framework;

public class ScanViewScanNotificationItemsPanel : ScanNotificationItemsPanel
{
	public AgeTransform ContentTable;

	protected override void Refresh()
	{
		base.Refresh();
		ContentTable.ArrangeChildren();
		base.AgeTransform.Height = ContentTable.Height;
	}
}
