using System.Collections.Generic;

/// <summary>
/// The battle view of a flotilla: its ships follow its motion; the GalaxyTargets under it serve as
/// fake targets spread over the formation.
/// </summary>
public class GalaxyEncounterFlotilla : GalaxyEncounterEntity
{
	private readonly EncounterEntityMotionController motionController = new EncounterEntityMotionController();

	private GalaxyTarget[] fakeTargets;

	public EncounterFlotilla EncounterFlotilla { get; set; }

	public EncounterEntityMotionController MotionController
	{
		get
		{
			return this.motionController;
		}
	}

	public override EncounterEntity EncounterEntity
	{
		get
		{
			return this.EncounterFlotilla;
		}
	}

	public int GetFakeTargetsCount()
	{
		return this.GetFakeTargets().Length;
	}

	public IGalaxyTarget GetFakeTargetAt(int index)
	{
		GalaxyTarget[] targets = this.GetFakeTargets();
		return (index >= 0 && index < targets.Length) ? targets[index] : null;
	}

	public override void UpdatePositionAndRotation(double currentTime)
	{
		base.UpdatePositionAndRotation(currentTime);
		this.motionController.SetLeader(this.Position, this.Rotation);
	}

	private GalaxyTarget[] GetFakeTargets()
	{
		if (this.fakeTargets == null)
		{
			this.fakeTargets = this.GetComponentsInChildren<GalaxyTarget>(true);
		}
		return this.fakeTargets;
	}
}
