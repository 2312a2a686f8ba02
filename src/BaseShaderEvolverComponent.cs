using System.Collections;
using UnityEngine;

/// <summary>
/// Runs a shader value from 0 to 1 (forward) or back from 1 to 0 (reverse), after an optional
/// delay; the evolution state is kept.
/// </summary>
public class BaseShaderEvolverComponent : MonoBehaviour
{
	public bool AutoStart;

	public float AutoStartEvolveDelay;

	public bool Started { get; private set; }

	public bool Forward { get; private set; }

	public float Delay { get; private set; }

	public float Progress { get; private set; }

	public virtual IEnumerator Start()
	{
		if (this.AutoStart && !this.Started)
		{
			this.StartOrReverse(true, this.AutoStartEvolveDelay);
		}

		yield break;
	}

	public void StartOrReverse(bool forward, float delay = 0f)
	{
		this.Started = true;
		this.Forward = forward;
		this.Delay = delay;
	}

	public void ForceStatus(bool atEnd)
	{
		this.Started = false;
		this.Forward = atEnd;
		this.Progress = atEnd ? 1f : 0f;
	}
}
