/*
 * Lists the star systems named by a lost-roots-connectivity notification. OnBeginShow caches the
 * notification, and Refresh binds one line per system ID, handing each line this window's game
 * object. OnSelectSystemCb moves the galaxy view to a node and closes the notification. OnEndHide
 * clears the cache and unbinds every line.
 */
using Cyrotor;
using UnityEngine;

public class LostRootsConnectivityNotificationWindow : NotificationWindow
	{
		public Transform LostRootsConnectivityNodeLinePrefab;

		public AgeControlScrollView GameNodeScrollView;

		public AgeTransform GameNodeTable;

		private NotificationLostRootsConnectivity NotificationLostRootsConnectivity
		{
			get;
			set;
		}

		protected override void OnBeginShow(bool instant)
		{
			base.OnBeginShow(instant);
			this.NotificationLostRootsConnectivity = (this.GuiNotification as NotificationLostRootsConnectivity);
			// Refresh reads this cached value, so it depends on OnBeginShow having run first.
			Game.AssertNotNull(this.NotificationLostRootsConnectivity);
		}

		protected override void OnEndHide()
		{
			this.NotificationLostRootsConnectivity = null;
			// Lines are unbound before the base hide runs, and the cache is cleared so a stale
			// notification is not kept.
			foreach (LostRootsConnectivityNodeLine nodeLine in this.GameNodeTable.GetChildren<LostRootsConnectivityNodeLine>(false))
			{
				nodeLine.Unbind();
			}
			base.OnEndHide();
		}

		protected override void Refresh()
		{
			base.Refresh();
			this.GameNodeTable.ReserveChildren(this.NotificationLostRootsConnectivity.SystemIDs.Count, this.LostRootsConnectivityNodeLinePrefab, "Node Line");
			this.GameNodeTable.RefreshChildrenIList<GameEntityGUID>(this.NotificationLostRootsConnectivity.SystemIDs, new AgeTransform.RefreshTableItem<GameEntityGUID>(this.BindNodeLine));
			this.GameNodeTable.ArrangeChildren(false);
			// Recomputed after ArrangeChildren so the scroll range matches the new table height.
			this.GameNodeScrollView.OnPositionRecomputed();
		}

		private void BindNodeLine(AgeTransform tableItem, GameEntityGUID systemID, int index)
		{
			LostRootsConnectivityNodeLine component = tableItem.GetComponent<LostRootsConnectivityNodeLine>();
			if (component != null)
			{
				component.Bind(base.gameObject, systemID);
			}
		}

		private void OnSelectSystemCb(GameNode gameNode)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(gameNode);
			Gui.GuiNotificationService.ToggleGuiNotification(base.GuiNotification, false);
		}
	}
