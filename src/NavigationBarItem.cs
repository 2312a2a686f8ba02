/*
 * Numbered navigation-bar entry that remembers a client object and a zero-based index. It shows
 * the index one-based, optionally through AgeUtils.ToRoman. On click it turns its toggle on and
 * messages the client with the index.
 */
using UnityEngine;

public class NavigationBarItem : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public AgePrimitiveLabel IndexLabel;

	private GameObject Client { get; set; }

	public int Index { get; private set; }

	public void Bind(GameObject client, int index, bool roman = false)
	{
		Client = client;
		Index = index;
		if (IndexLabel != null)
		{
			// Index 2 is displayed from the value 3.
			IndexLabel.Text = ((!roman) ? (Index + 1).ToString() : AgeUtils.ToRoman(Index + 1));
		}
	}

	private void OnClickCb(GameObject obj = null)
	{
		Toggle.State = true;
		if (Client != null)
		{
			Client.SendMessage("OnClickNavigationBarItem", Index);
		}
	}
}
