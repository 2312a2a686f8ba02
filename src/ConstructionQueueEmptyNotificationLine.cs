/*
 * Notification row that shows a star system's name. Bind stores the system and client and shows
 * the row. RefreshContent hides an unbound row, or else writes the name and re-centres the title
 * group. Selection is passed on to the client together with the system.
 */
using UnityEngine;

public class ConstructionQueueEmptyNotificationLine : GuiBehaviour
{
	public AgeTransform TitleGroup;
	public AgePrimitiveLabel SystemName;

	private ColonizedStarSystem colonizedStarSystem;

	private GameObject Client { get; set; }

	public void Bind(ColonizedStarSystem colonizedStarSystem, GameObject client)
	{
		this.colonizedStarSystem = colonizedStarSystem;
		Client = client;
		this.AgeTransform.Visible = true;
	}

	public void Unbind()
	{
		this.colonizedStarSystem = null;
		Client = null;
		this.AgeTransform.Visible = false;
	}

	public void RefreshContent()
	{
		if (this.colonizedStarSystem == null)
		{
			this.AgeTransform.Visible = false;
			return;
		}
		this.SystemName.Text = this.colonizedStarSystem.LocalizedName;
		// The group is fitted to its children before centring, so the new name's width is used.
		this.TitleGroup.FitToLastVisibleChildHorizontally();
		this.TitleGroup.CenterOnParentHorizontally();
	}

	private void OnSelectSystemCb()
	{
		// The message reuses the name OnSelectSystemCb and passes the bound system as its
		// argument.
		this.Client.SendMessage("OnSelectSystemCb", this.colonizedStarSystem);
	}
}
