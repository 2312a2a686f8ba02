/*
 * Binds a notification row to a colonized system and an affinity, then fills its labels in
 * RefreshContent. Bind shows the row, Unbind clears and hides it, and a click forwards the system
 * to the client.
 */
using Cyrotor;
using UnityEngine;

/// <summary>
/// A row naming a system and the affinity of the population it gained or lost.
/// </summary>
public class PopulationChangeNotificationLine : GuiBehaviour
{
	public AgePrimitiveLabel SystemName;

	public AgePrimitiveLabel PopulationName;

	private ColonizedStarSystem colonizedStarSystem;

	private StaticString populationAffinity;

	private bool isPopulationLost;

	private GameObject Client { get; set; }

	public void Bind(ColonizedStarSystem colonizedStarSystem, StaticString populationAffinity, GameObject client, bool isPopulationLost)
	{
		this.colonizedStarSystem = colonizedStarSystem;
		this.populationAffinity = populationAffinity;
		this.Client = client;
		this.isPopulationLost = isPopulationLost;
		this.AgeTransform.Visible = true;
	}

	public void Unbind()
	{
		this.colonizedStarSystem = null;
		this.populationAffinity = StaticString.Empty;
		this.Client = null;
		this.AgeTransform.Visible = false;
	}

	public void RefreshContent()
	{
		// An unbound row hides itself instead of showing stale text.
		if (this.colonizedStarSystem == null)
		{
			this.AgeTransform.Visible = false;
			return;
		}
		this.SystemName.Text = this.colonizedStarSystem.LocalizedName;
		string populationTitle = Gui.GetLocalizedTitle(this.populationAffinity);
		// A lost population is wrapped in a localized format, while a gained one shows the bare
		// title.
		this.PopulationName.Text = this.isPopulationLost ? Gui.Localize("%NotificationPopulationLostLineFormat", populationTitle) : populationTitle;
	}

	private void OnSelectSystemCb()
	{
		// SendMessage calls OnSelectSystemCb on the client object's components, passing the bound
		// system.
		this.Client.SendMessage("OnSelectSystemCb", this.colonizedStarSystem);
	}
}
