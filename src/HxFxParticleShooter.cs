// Stand-in for the effects system's particle emitter: keeps its tags, size and on/off state; emits nothing.
using System;
using UnityEngine;

public class HxFxParticleShooter : HxFxBehaviour
{
	public string[] Tags = new string[0];

	public float SizeMultiplier = 1f;

	public bool On = true;

	public bool ContainsTag(string tag)
	{
		return Array.IndexOf(this.Tags, tag) >= 0;
	}
}
