using UnityEngine;

/// <summary>
/// One downloadable content in the list of the DLC window, with its activation toggle.
/// </summary>
public class DLCItem : GuiBehaviour
{
	public AgeControlToggle ActivateToggle;

	public GameObject Client { get; private set; }

	public GuiDLC GuiDLC { get; private set; }

	public void Refresh(GameObject client, GuiDLC guiDLC, bool activated)
	{
		this.Client = client;
		this.GuiDLC = guiDLC;
		if (this.ActivateToggle != null)
		{
			this.ActivateToggle.State = activated;
		}
	}
}
