// Stand-in for the effects system's behaviour base: a MonoBehaviour that keeps whether it has loaded.
using UnityEngine;

public class HxFxBehaviour : MonoBehaviour
{
	protected bool loaded;
}
