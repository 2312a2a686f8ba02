using UnityEngine;

/// <summary>
/// Base of the visual modules of a ship model: keeps when the module arrives, leaves, is deployed
/// and deactivated (module time, in seconds), and whether it has loaded. Nothing is drawn.
/// </summary>
public class GalaxyModule : HxFxBehaviour, IGalaxyModule
{
	public bool Arrived { get; private set; }

	public GalaxyModuleStatusModifier StatusModifier { get; private set; }

	public float ArriveInTime { get; private set; }

	public float LeaveInTime { get; private set; }

	public float DeployInTime { get; private set; }

	public float DeactivateInTime { get; private set; }

	public bool Loaded
	{
		get
		{
			return this.loaded;
		}
	}

	public float CurrentTime()
	{
		return Time.time;
	}

	public void SetInitialStatus(bool arrived, GalaxyModuleStatusModifier modifier)
	{
		this.Arrived = arrived;
		this.StatusModifier = modifier;
		this.ArriveInTime = arrived ? this.CurrentTime() : float.MaxValue;
	}

	public void ArriveIn(float delay, GalaxyModuleStatusModifier modifier)
	{
		this.Arrived = true;
		this.StatusModifier = modifier;
		this.ArriveInTime = this.CurrentTime() + delay;
	}

	public void LeaveIn(float delay)
	{
		this.Arrived = false;
		this.LeaveInTime = this.CurrentTime() + delay;
	}

	public void DeployIn(float delay)
	{
		this.DeployInTime = this.CurrentTime() + delay;
	}

	public void DeactivateIn(float delay)
	{
		this.DeactivateInTime = this.CurrentTime() + delay;
	}

	public virtual void ForceLoadIFN()
	{
		this.loaded = true;
	}
}
