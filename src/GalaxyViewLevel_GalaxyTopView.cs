/*
 * Places the top-view camera at a fixed serialized position, looking toward a serialized target,
 * with the level's vertical field of view.
 */
using System;
using UnityEngine;

public class GalaxyViewLevel_GalaxyTopView : GalaxyViewLevel
{
	[SerializeField]
	private Vector3 cameraTargetDefaultPosition = Vector3.zero;

	[SerializeField]
	private Vector3 cameraDefaultPosition = Vector3.zero;

	public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
	{
        position = this.cameraDefaultPosition;
        // The rotation looks from the default position toward the target, with world up as the up
        // axis.
        rotation = Quaternion.LookRotation(Vector3.Normalize(this.cameraTargetDefaultPosition - this.cameraDefaultPosition), Vector3.up);
        fieldOfView = base.VerticalFieldOfView;
	}

	protected override void GalaxyView_GalaxyViewTechniqueChange(object sender, GalaxyViewTechniqueChangeEventArgs e)
	{
        // The layer is reapplied on a technique change only while this level is focused.
        if (base.IsFocused)
        {
            this.ApplyLayer();
        }
	}
}
