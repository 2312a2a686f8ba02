// Stand-in for the framework's GUI animation: the base of single modifiers; starting one completes at once.
using UnityEngine;

public class AgeModifier : MonoBehaviour
{
	public float StartDelay { get; set; }

	public float Duration { get; set; }

	public bool Running { get; set; }

	public void StartAnimation()
	{
		this.Running = false;
	}

	public void PauseAnimation()
	{
		this.Running = false;
	}

	public bool IsRunning
	{
		get
		{
			return this.Running;
		}
	}

	public void StartAnimationReverse()
	{
		this.Running = false;
	}

	public void ResetAndUpdate()
	{
		this.Running = false;
	}

	public void ResetToEndAndUpdate()
	{
		this.Running = false;
	}
}
