// Stand-in for the effects system's particle spawner: hands out particle ids and keeps the particles added; draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class HxFxSystemComponentShurikenNewParticle : HxFxBehaviour
{
	private int lastParticleUniqueId;

	private readonly List<HxShurikenNewParticle> particles = new List<HxShurikenNewParticle>();

	public List<HxShurikenNewParticle> Particles
	{
		get
		{
			return this.particles;
		}
	}

	public int GetNewParticleUniqueId()
	{
		this.lastParticleUniqueId++;
		return this.lastParticleUniqueId;
	}

	public void AddParticle(HxShurikenNewParticle particle, float delay, ScriptableObject evolver)
	{
		this.particles.Add(particle);
	}
}
