/*
 * Lists the laws named by a law-cancelled notification. Every show marks the window dirty, so
 * Refresh rebuilds one line per cancelled law and then re-arranges the content container around
 * the table.
 */
using Cyrotor;
using System;
using UnityEngine;

public class LawCancelledNotificationWindow : NotificationWindow
	{
		public Transform LawCancelledLinePrefab;

		public AgeTransform LawCancelledLinesTable;

		public AgeTransform ContentContainer;

		public float MaxMainContainerHeight;

		private NotificationLawCancelled NotificationLawCancelled
		{
			get;
			set;
		}

		protected override void OnBeginShow(bool instant)
		{
			base.OnBeginShow(instant);
			// Forces a refresh on every show so a reused window does not keep the lines of the
			// previous notification.
			this.Dirty = true;
		}

		protected override void Refresh()
		{
			base.Refresh();
			this.NotificationLawCancelled = (this.GuiNotification as NotificationLawCancelled);
			Gui.AssertNotNull(this.NotificationLawCancelled);
			this.LawCancelledLinesTable.ReserveChildren(this.NotificationLawCancelled.CancelledLaws.Count, this.LawCancelledLinePrefab, "CancelledLawLine");
			this.LawCancelledLinesTable.RefreshChildrenIList<LawDefinition>(this.NotificationLawCancelled.CancelledLaws, new AgeTransform.RefreshTableItem<LawDefinition>(this.BindCancelledLawLine));
			this.LawCancelledLinesTable.ArrangeChildren(false);
			// Arranged after the lines table so the container uses the table's new size.
			this.ContentContainer.ArrangeChildren(false);
		}

		private void BindCancelledLawLine(AgeTransform tableItem, LawDefinition lawDefinition, int index)
		{
			LawCancelledNotificationLine component = tableItem.GetComponent<LawCancelledNotificationLine>();
			// An item without a LawCancelledNotificationLine component is skipped rather than
			// failing.
			if (component != null)
			{
				component.Bind(lawDefinition);
			}
		}
	}
