/*
 * Shows one completed construction: Bind stores the context, the constructible and a client object
 * and makes the row visible, RefreshContent fills the labels, and OnSelectSystemCb sends the
 * system to the client.
 */
using UnityEngine;

/// <summary>
/// A row naming a completed construction and the system it was built in.
/// </summary>
public class ConstructionCompletedNotificationLine : GuiBehaviour
{
	public AgePrimitiveLabel SystemName;

	public AgePrimitiveLabel ConstructibleName;

	private IGameEntity context;

	private IConstructible constructible;

	private GameObject Client { get; set; }

	public void Bind(IGameEntity context, IConstructible constructible, GameObject client)
	{
		this.context = context;
		this.constructible = constructible;
		this.Client = client;
		this.AgeTransform.Visible = true;
	}

	public void Unbind()
	{
		this.context = null;
		this.constructible = null;
		this.Client = null;
	}

	public void RefreshContent()
	{
		// Without a constructible the row hides itself.
		if (this.constructible == null)
		{
			this.AgeTransform.Visible = false;
			return;
		}
		ColonizedStarSystem colonizedStarSystem = this.context as ColonizedStarSystem;
		// Contexts other than a colonized star system leave the system name empty.
		this.SystemName.Text = (colonizedStarSystem != null) ? colonizedStarSystem.LocalizedName : string.Empty;
		this.ConstructibleName.Text = Gui.GetLocalizedTitle(this.constructible.Name);
	}

	private void OnSelectSystemCb()
	{
		ColonizedStarSystem colonizedStarSystem = this.context as ColonizedStarSystem;
		// Only a colonized star system context sends the message to the client.
		if (colonizedStarSystem != null)
		{
			this.Client.SendMessage("OnSelectSystemCb", colonizedStarSystem);
		}
	}
}
