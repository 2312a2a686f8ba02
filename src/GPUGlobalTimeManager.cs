// The game's component GPUGlobalTimeManager.
using UnityEngine;

public class GPUGlobalTimeManager : MonoBehaviour
{
	// The time the shader effects run on: the engine's time.
	public float CurrentTime
	{
		get
		{
			return Time.time;
		}
	}
}
