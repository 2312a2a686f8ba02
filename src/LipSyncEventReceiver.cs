using UnityEngine;

/// <summary>
/// The component a lip-sync event is sent to.
/// </summary>
public class LipSyncEventReceiver : MonoBehaviour
{
}
