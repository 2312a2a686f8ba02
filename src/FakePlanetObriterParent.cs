// Stand-in for the marker of the object orbiters are parented to when a planet model has no renderer.
using UnityEngine;

public class FakePlanetObriterParent : MonoBehaviour
{
}
