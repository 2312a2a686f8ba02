using UnityEngine;

/// <summary>
/// A wrecked mothership in the node's label window, with the fleet that could reclaim it; its
/// click asks the window to reclaim it.
/// </summary>
public class WreckedMothershipItem : GuiBehaviour
{
	public AgePrimitiveLabel NameLabel;

	public AgeTransform InProgressGroup;

	public WreckedMothership WreckedMothership { get; private set; }

	public GameObject Client { get; private set; }

	public Fleet Fleet { get; private set; }

	public void Bind(WreckedMothership wreckedMothership, GameObject client, Fleet fleet)
	{
		this.WreckedMothership = wreckedMothership;
		this.Client = client;
		this.Fleet = fleet;
	}

	public void Refresh()
	{
		if (this.WreckedMothership == null)
		{
			return;
		}

		if (this.NameLabel != null && this.WreckedMothership.Mothership != null)
		{
			this.NameLabel.Text = this.WreckedMothership.Mothership.LocalizedName;
		}

		if (this.InProgressGroup != null)
		{
			this.InProgressGroup.Visible = this.WreckedMothership.IsInProgress;
		}
	}

	private void OnReclaimCb(GameObject obj = null)
	{
		if (this.Client != null && this.WreckedMothership != null)
		{
			this.Client.SendMessage("OnReclaimMothership", this.WreckedMothership);
		}
	}
}
