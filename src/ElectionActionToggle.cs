using UnityEngine;

/// <summary>
/// A toggle standing for one election action; switching it on tells the client
/// (OnElectionActionToggledCb with this toggle).
/// </summary>
public class ElectionActionToggle : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public AgePrimitiveImage Icon;

	private GameObject client;

	public ElectionActionDefinition ElectionActionDefinition { get; private set; }

	public Empire Empire { get; private set; }

	public void Bind(ElectionActionDefinition electionActionDefinition, Empire empire, GameObject client)
	{
		this.ElectionActionDefinition = electionActionDefinition;
		this.Empire = empire;
		this.client = client;
		this.Toggle.OnSwitchObject = base.gameObject;
		this.Toggle.OnSwitchMethod = "OnToggleCb";
		if (this.Icon != null)
		{
			this.Icon.Image = Gui.GetTexture(electionActionDefinition.Name, Gui.ImageSize.Small, null);
		}
	}

	private void OnToggleCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnElectionActionToggledCb", this);
		}
	}
}
