using UnityEngine;

/// <summary>
/// The battle camera that shows the whole arena from above.
/// </summary>
public class EncounterCameraOverviewController : MonoBehaviour
{
}
