using UnityEngine;

/// <summary>
/// The feedback shown at a star system whose wonder brings a victory.
/// </summary>
public class GalaxyWonderVictoryFeedback : MonoBehaviour
{
	public bool Initialized { get; private set; }

	public void Init()
	{
		this.Initialized = true;
	}

	public void Release()
	{
		this.Initialized = false;
	}
}
