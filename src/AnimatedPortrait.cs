// The game's portrait model shown by a portrait display, with the animation receiver found on it.
using UnityEngine;

public class AnimatedPortrait
{
	public AnimatedPortrait(GameObject model)
	{
		this.Model = model;
		if (model != null)
		{
			this.AnimationDataReceiver = model.GetComponent<IAnimationDataReceiver>();
			this.LipSync = model.GetComponent<DiplomaticPortraitLipSync>();
		}
	}

	public GameObject Model { get; private set; }

	public IAnimationDataReceiver AnimationDataReceiver { get; private set; }

	public DiplomaticPortraitLipSync LipSync { get; private set; }
}
