/*
 * Carries the newly set free camera target to event handlers.
 */
using System;

public class EncounterFreeCameraTargetSetEventArgs : EventArgs
{
	public EncounterFreeCameraTargetSetEventArgs(ICameraTarget cameraTarget)
	{
		this.CameraTarget = cameraTarget;
	}

	public ICameraTarget CameraTarget { get; private set; }
}
