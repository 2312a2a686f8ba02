using System;

/// <summary>
/// The free battle camera that tells when the target it follows changes.
/// </summary>
public class EncounterCameraFPSController_FreeCamera : EncounterFreeCameraController
{
	public event EventHandler<EncounterFreeCameraTargetSetEventArgs> TargetSet;

	public override ICameraTarget Target
	{
		get
		{
			return base.Target;
		}
		set
		{
			base.Target = value;
			if (this.TargetSet != null)
			{
				this.TargetSet(this, new EncounterFreeCameraTargetSetEventArgs(value));
			}
		}
	}
}
