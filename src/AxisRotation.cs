// Stand-in for the spinning of a model around its axis: turns its transform each frame while enabled.
using UnityEngine;

public class AxisRotation : MonoBehaviour
{
	public Vector3 Axis = Vector3.up;

	public float DegreesPerSecond;

	public void Update()
	{
		this.transform.Rotate(this.Axis * (this.DegreesPerSecond * Time.deltaTime));
	}
}
