// Stand-in for the effects system's particle spawn record.
using UnityEngine;

public struct HxShurikenNewParticle
{
	public int EvolverMaterialIndex;

	public int UniqueId;

	public Vector3 Pos;

	public Vector3 Direction;

	public Vector3 Up;

	/// <summary>
	/// Builds a particle with no evolver material (index -1), facing forward with up pointing up;
	/// UniqueId is 0 and Pos is the origin.
	/// </summary>
	public static HxShurikenNewParticle CreateDefaultHxShurikenNewParticle()
	{
		HxShurikenNewParticle particle = new HxShurikenNewParticle();
		particle.EvolverMaterialIndex = -1;
		particle.Direction = Vector3.forward;
		particle.Up = Vector3.up;
		return particle;
	}
}
