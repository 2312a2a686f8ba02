using UnityEngine;

/// <summary>
/// Captures the lighting of a scene once it is ready to be shot; the capture itself is not drawn here.
/// </summary>
public class GlobalIlluminationComputer : MonoBehaviour
{
	public bool Shot { get; private set; }

	protected virtual bool ReadyToShoot()
	{
		return true;
	}

	protected virtual void Update()
	{
		if (!this.Shot && this.ReadyToShoot())
		{
			this.Shot = true;
		}
	}
}
