// Stand-in for the effects system's particle material: its index in the system and the evolver that animates it.
using UnityEngine;

public class HxFxEvolverMaterial : ScriptableObject
{
	public int Index;

	public ScriptableObject Evolver;
}
