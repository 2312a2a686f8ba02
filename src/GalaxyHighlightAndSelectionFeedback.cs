using UnityEngine;

/// <summary>
/// The highlight and selection feedback shown under a galaxy entity; it keeps the state set on it.
/// </summary>
public class GalaxyHighlightAndSelectionFeedback : MonoBehaviour
{
	public bool Highlighted { get; set; }

	public bool Selected { get; set; }

	public void Release()
	{
		this.Highlighted = false;
		this.Selected = false;
	}
}
