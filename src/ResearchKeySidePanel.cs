// The game's side panel with the key of the technology screen and its zoom toggle.
using UnityEngine;

public class ResearchKeySidePanel : SidePanel
{
	public AgeControlToggle ZoomInToggle;

	public GameObject Client { get; set; }
}
