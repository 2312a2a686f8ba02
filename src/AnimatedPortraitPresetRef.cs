using UnityEngine;

/// <summary>
/// Names the portrait preset (pose and framing) a panel asks for when it binds a hero portrait.
/// </summary>
public class AnimatedPortraitPresetRef : MonoBehaviour
{
	public string PresetName;
}
