/*
 * Shows an alliance update notification, with a rename block holding the old and new names and a
 * table of member empires, each shown or hidden by the update type. Destroy hides the member
 * table, and only Rename shows the rename block. OnBeginShow reads the notification and sets group
 * visibility. On the first show both groups start hidden and OnEndShow reveals and animates them
 * after the window has finished showing; on later shows they become visible at once. Refresh fills
 * the table and label texts. A None type logs an error and hides the window in both OnBeginShow
 * and Refresh.
 */
using UnityEngine;
using Cyrotor.Gui;

public class AllianceUpdateNotificationWindow : SimpleDescriptionNotificationWindow
{
	public Transform MemberLinePrefab;

	public AgeTransform MembersGroup;

	public AgeTransform MembersTable;

	public AgeTransform RenameGroup;
	
	public AgePrimitiveLabel PreviousNameLabel;

	public AgePrimitiveLabel NewNameLabel;

	#region Properties
	/// <summary>
	/// Set by both OnBeginShow and Refresh from GuiNotification, so each works even if the other
	/// has not run yet.
	/// </summary>
	private NotificationAllianceUpdate NotificationAllianceUpdate { get; set; }

	#endregion
	
	#region Protected methods
	protected override void OnBeginShow(bool instant)
	{
		this.NotificationAllianceUpdate = this.GuiNotification as NotificationAllianceUpdate;
		Gui.Assert(this.NotificationAllianceUpdate != null);

		base.OnBeginShow(instant);

		if (this.NotificationAllianceUpdate.UpdateType == NotificationAllianceUpdate.UpdateTypes.None)
		{
			Gui.LogError("Unknown update type for the Alliance Update Notification");
			this.Hide(true);
			return;
		}

		// On a first show the groups stay hidden here so that OnEndShow can start their modifiers
		// after the window's own show finishes; later shows reset the modifiers and display the
		// groups immediately.
		if (this.FirstShow)
		{
			this.RenameGroup.Visible = false;
			this.MembersGroup.Visible = false;
		}
		else
		{
			if (this.NotificationAllianceUpdate.UpdateType == NotificationAllianceUpdate.UpdateTypes.Rename)
			{
				this.RenameGroup.Visible = true;
				this.RenameGroup.ResetAllModifiers(false, true, true);
			}
			else
			{
				this.RenameGroup.Visible = false;
			}

			if (this.NotificationAllianceUpdate.UpdateType != NotificationAllianceUpdate.UpdateTypes.Destroy)
			{
				this.MembersGroup.Visible = true;
				this.MembersGroup.ResetAllModifiers(false, true, true);
			}
			else
			{
				this.MembersGroup.Visible = false;
			}
		}
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();

		if (this.FirstShow)
		{
			if (this.NotificationAllianceUpdate.UpdateType == NotificationAllianceUpdate.UpdateTypes.Rename)
			{
				this.RenameGroup.Visible = true;
				this.RenameGroup.StartAllModifiers(true, true);
			}

			if (this.NotificationAllianceUpdate.UpdateType != NotificationAllianceUpdate.UpdateTypes.Destroy)
			{
				this.MembersGroup.Visible = true;
				this.MembersGroup.StartAllModifiers(true, true);
			}
		}
	}

	protected override void Refresh()
	{
		this.NotificationAllianceUpdate = this.GuiNotification as NotificationAllianceUpdate;
		Gui.Assert(this.NotificationAllianceUpdate != null);

		base.Refresh();

		if (this.NotificationAllianceUpdate.UpdateType == NotificationAllianceUpdate.UpdateTypes.None)
		{
			Gui.LogError("Unknown update type for the Alliance Update Notification");
			this.Hide(true);
			return;
		}
		
		if (this.NotificationAllianceUpdate.UpdateType != NotificationAllianceUpdate.UpdateTypes.Destroy)
		{
			// Creates enough rows from MemberLinePrefab for every empire before binding, so each
			// list item gets its own row.
			this.MembersTable.ReserveChildren(this.NotificationAllianceUpdate.AllianceGuiEmpires.Count, this.MemberLinePrefab, "AllianceMemberLine");
			this.MembersTable.RefreshChildrenIList<GuiEmpire>(this.NotificationAllianceUpdate.AllianceGuiEmpires, this.BindMemberLine);
			this.MembersTable.ArrangeChildren(false);
			// The group's height is set to the table's bottom edge so it grows with the member
			// count; for example Y 20, height 150, bottom margin 5 and offset 0 give 175.
			this.MembersGroup.Height = this.MembersTable.Y + this.MembersTable.Height + this.MembersTable.PixelMarginBottom + this.MembersTable.PixelOffsetBottom;
		}

		// Names are written only for Rename, so the labels keep their previous text for other
		// types while their group is hidden.
		if (this.NotificationAllianceUpdate.UpdateType == NotificationAllianceUpdate.UpdateTypes.Rename)
		{
			this.PreviousNameLabel.Text = this.NotificationAllianceUpdate.OldAllianceName;
			this.NewNameLabel.Text = this.NotificationAllianceUpdate.AllianceName;
		}
	}

	/// <summary>
	/// Rows without an AllianceMemberLine component are left unbound rather than failing.
	/// </summary>
	private void BindMemberLine(AgeTransform tableItem, GuiEmpire guiEmpire, int index)
	{
		AllianceMemberLine allianceMemberLine = tableItem.GetComponent<AllianceMemberLine>();
		
		if (allianceMemberLine != null)
		{
			allianceMemberLine.Bind(guiEmpire, AgeTextAnchor.MiddleCenter);
		}
	}
	#endregion
}
