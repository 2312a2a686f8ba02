using UnityEngine;

/// <summary>
/// Renders the battle in scan view; shown only while the scan view is on.
/// </summary>
public class ScanViewBattleRenderer : MonoBehaviour
{
	public bool IsShown { get; private set; }

	public void Show(bool show)
	{
		this.IsShown = show;
		this.gameObject.SetActive(show);
	}
}
