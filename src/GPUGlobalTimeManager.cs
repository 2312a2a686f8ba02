// The game's component GPUGlobalTimeManager.
using UnityEngine;

public class GPUGlobalTimeManager : MonoBehaviour
{
}
