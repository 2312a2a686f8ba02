using UnityEngine;

/// <summary>
/// Marks where a ship model's labels are shown.
/// </summary>
public class GalaxyUISlotDummy : MonoBehaviour
{
}
